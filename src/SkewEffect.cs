/*
 * Image effect for the skew camera: each render is warped by the skew shader, then composited into
 * output with the default sprite material. SetParams does nothing until Start has built the skew
 * material.
 */
using UnityEngine;

public class SkewEffect : MonoBehaviour
{
    Shader skewShader;
    Material skewShadowMaterial;
    Material defaultSpriteMaterial;

    public RenderTexture output;

    void Start()
    {
        skewShader = Resources.Load<Shader>("ShadowEffect/SkewSprite");

        skewShadowMaterial = new Material(skewShader);

        defaultSpriteMaterial = new Material(Shader.Find("Sprites/Default"));
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        Graphics.Blit(source, destination, skewShadowMaterial);
        // Writes into output, which ShadowEffect points at its shadow texture, so successive
        // caster renders gather there.
        Graphics.Blit(destination, output, defaultSpriteMaterial);
    }

    public void SetParams(float skew, float scale, Vector3 screenOffset, Vector3 worldOffset, Vector3 viewportPosition)
    {
        if (skewShadowMaterial)
        {
            skewShadowMaterial.SetFloat("_HorizontalSkew", skew);
            skewShadowMaterial.SetFloat("_VerticalScale", scale);
            skewShadowMaterial.SetVector("_ScreenOffset", screenOffset);
            skewShadowMaterial.SetVector("_WorldOffset", worldOffset);
            skewShadowMaterial.SetVector("_ViewportPosition", viewportPosition);
        }
    }

    void LateUpdate()
    {
        Camera cam = GetComponent<Camera>();

        // Scales orthographic size with the viewport rect height: a full-height rect gives 220, a
        // half-height one 110.
        cam.orthographicSize = 220.0f * cam.rect.height;
    }
}
