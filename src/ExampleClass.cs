/*
 * Passes the camera's rendered image through mat as a full-screen effect on every render.
 */
using UnityEngine;

public class ExampleClass : MonoBehaviour
{
    public Material mat;


    void OnRenderImage(RenderTexture src, RenderTexture dest)
    {
        Graphics.Blit(src, dest, mat);
    }

}
