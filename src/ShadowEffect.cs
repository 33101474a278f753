/*
 * Draws shadows for a listed set of renderers on the camera it is attached to. Before that camera
 * culls, helper cameras render casters and occluders alone into a temporary texture. Each caster
 * is then rendered again through a skew camera whose SkewEffect warps it and gathers the result
 * into a shadow texture. After the main render, the frame is blitted through a shadow material
 * that combines it with both textures, and the temporaries are released. Both lists are cleared on
 * every scene load.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering;

[RequireComponent(typeof(Camera))]
[RequireComponent(typeof(GameCamera))]
public class ShadowEffect : MonoBehaviour
{
    public bool flipY = false;
    /// <summary>
    /// Sent to the skew material, negated when flipY is set; scale gets the same sign flip.
    /// </summary>
    public float horizontalSkew = 0.0f;
    Shader shadowShader;
    Material shadowShaderMaterial;

    /// <summary>
    /// Temporaries taken in OnPreCull and released in OnRenderImage of the same frame:
    /// renderTexture holds casters and occluders alone, skewTexture is the skew camera's target,
    /// and shadowTexture gathers every caster's skewed image.
    /// </summary>
    RenderTexture renderTexture;
    RenderTexture skewTexture;
    RenderTexture shadowTexture;

    /// <summary>
    /// _camera renders the Shadow layer; _bgCamera copies it but culls nothing, so rendering it
    /// only clears its target; _skewCamera renders one caster at a time. All three are created
    /// lazily as separate GameObjects.
    /// </summary>
    Camera _camera;
    Camera _skewCamera;
    Camera _bgCamera;

    SkewEffect _skewRenderer;

    public List<Renderer> casters = new List<Renderer>();

    public List<GameObject> occluders = new List<GameObject>();

    /// <summary>
    /// When false, CheckCasterBounds accepts every caster; casterMargin widens the horizontal range
    /// it accepts on both sides.
    /// </summary>
    public bool filterCasters = true;
    public float casterMargin = 100.0f;

    public Color shadowColor = Color.black;

    public float scale = 0.5f;

    Vector2 _offset = Vector2.zero;

    /// <summary>
    /// Original layers indexed like the lists, saved before objects move to the Shadow layer and
    /// used to restore them; rebuilt every frame at the current list counts.
    /// </summary>
    int[] castersLayers = new int[1];
    int[] occludersLayers = new int[1];

    void OnEnable()
    {
        CreateMaterialsIfNeeded();
    }

    /// <summary>
    /// After a scene load both lists are empty, so OnPreCull returns early until they are filled
    /// again.
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        occluders.Clear();
        casters.Clear();
    }

    /// <summary>
    /// Destroying the skew camera's GameObject also removes its SkewEffect, so OnPreCull builds new
    /// helpers if this component is enabled again.
    /// </summary>
    void OnDisable()
    {
        DestroyMaterials();

        if (_camera)
        {
            DestroyImmediate(_camera.gameObject);
            _camera = null;
        }
        if (_bgCamera)
        {
            DestroyImmediate(_bgCamera.gameObject);
            _bgCamera = null;
        }
        if (_skewCamera)
        {
            DestroyImmediate(_skewCamera.gameObject);
            _skewCamera = null;
        }
    }

    void Start()
    {
        CreateMaterialsIfNeeded();

        // Overwrites any value set in the Inspector with the device check.
        flipY = ShouldFlip();

        SceneManager.sceneLoaded += OnSceneLoaded;
    }


    // graphics device types that must be flipped Y when rendering into RT, due to different
    // texture sampling coordinate conventions
    bool ShouldFlip()
    {
        GraphicsDeviceType renderer = SystemInfo.graphicsDeviceType;
        if (renderer == GraphicsDeviceType.OpenGLCore ||
            renderer == GraphicsDeviceType.OpenGLES2 ||
            renderer == GraphicsDeviceType.OpenGLES3)
            return true;

        return false;
    }

    void OnPreCull()
    {
        // With no casters no textures are taken, which is why OnRenderImage releases them only
        // when the list is non-empty.
        if (casters == null || casters.Count == 0)
            return;

        Camera currentCamera = GetComponent<Camera>();

        int width = currentCamera.pixelWidth;
        int height = currentCamera.pixelHeight;

        // Sized to the main camera's pixel size with a 16-bit depth buffer, so the textures follow
        // resolution changes frame by frame.
        renderTexture = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.Default);
        skewTexture = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.Default);
        shadowTexture = RenderTexture.GetTemporary(width, height, 16, RenderTextureFormat.Default);

        if (_camera == null)
        {
            GameObject bgCameraGO = new GameObject("BackgroundCamera");
            GameObject renderCameraGO = new GameObject("RenderCamera");

            _camera = renderCameraGO.AddComponent<Camera>();
            _bgCamera = bgCameraGO.AddComponent<Camera>();
        }

        // Copied again every frame so the helper tracks the main camera's projection and
        // transform. It is disabled so Unity renders it only through the explicit Render calls,
        // and it clears to transparent black so untouched pixels have zero alpha.
        _camera.CopyFrom(currentCamera);
        _camera.depth = -100.0f;
        _camera.renderingPath = RenderingPath.Forward;
        _camera.enabled = false;
        _camera.backgroundColor = new Color(0.0f, 0.0f, 0.0f, 0.0f);
        _camera.clearFlags = CameraClearFlags.SolidColor;
        _camera.cullingMask = LayerMask.GetMask("Shadow");

        // A culling mask of 0 draws no objects, so a render only clears the target to the
        // transparent colour.
        _bgCamera.CopyFrom(_camera);
        _bgCamera.cullingMask = 0;

        if (_skewCamera == null)
        {
            GameObject skewCameraGO = new GameObject("SkewCamera");

            _skewCamera = skewCameraGO.AddComponent<Camera>();
            _skewRenderer = skewCameraGO.AddComponent<SkewEffect>();
        }
        // Copied from _camera, so it also sees only the Shadow layer.
        _skewCamera.CopyFrom(_camera);

        if (casters != null)
        {
            // Entries for null casters stay 0 and are never read, because the restore loop skips
            // nulls too.
            castersLayers = new int[casters.Count];

            for (int i = 0; i < casters.Count; i++)
            {
                if (casters[i] != null)
                {
                    castersLayers[i] = casters[i].gameObject.layer;
                    casters[i].gameObject.layer = LayerMask.NameToLayer("Shadow");
                }
            }
        }

        if (occluders != null)
        {
            occludersLayers = new int[occluders.Count];

            for (int i = 0; i < occluders.Count; i++)
            {
                if (occluders[i] != null)
                {
                    occludersLayers[i] = occluders[i].layer;
                    // Occluders join the Shadow layer for this render only, so renderTexture holds
                    // both casters and occluders.
                    occluders[i].layer = LayerMask.NameToLayer("Shadow");
                }
            }
        }

        // The target is set for this one render and cleared straight after.
        _camera.targetTexture = renderTexture;
        _camera.Render();
        _camera.targetTexture = null;

        // Layers are restored before the per-caster pass, so each skew render sees only its own
        // caster on the Shadow layer.
        if (casters != null)
        {
            for (int i = 0; i < casters.Count; i++)
            {
                if (casters[i] != null)
                {
                    casters[i].gameObject.layer = castersLayers[i];
                }
            }
        }

        if (occluders != null)
        {
            for (int i = 0; i < occluders.Count; i++)
            {
                if (occluders[i] != null)
                {
                    occluders[i].layer = occludersLayers[i];
                }
            }
        }

        _skewCamera.targetTexture = skewTexture;
        _bgCamera.targetTexture = skewTexture;

        // Always true here, since the early return above already rules out a null list.
        if (casters != null)
        {
            // clear the skew texture
            _bgCamera.targetTexture = shadowTexture;
            // Clears shadowTexture first, because the skew renders below only add into it.
            _bgCamera.Render();

            // Each skew render's SkewEffect copies its result into shadowTexture, so all casters
            // gather there.
            _skewRenderer.output = shadowTexture;
            _bgCamera.targetTexture = skewTexture;
            _bgCamera.Render();

            GameCamera gameCamera = GetComponent<GameCamera>();

            for (int i = 0; i < casters.Count; i++)
            {
                // Casters that fail the bounds test are left out of the shadow texture, but they
                // were still drawn into renderTexture above.
                if (casters[i] != null && CheckCasterBounds(gameCamera, casters[i]))
                {
                    // force shadow layer on for rendering the shadow pass
                    castersLayers[i] = casters[i].gameObject.layer;
                    casters[i].gameObject.layer = LayerMask.NameToLayer("Shadow");

                    if (_skewRenderer)
                    {
                        // calc a position for the skew camera that is far behind all of the renderers
                        _skewCamera.transform.position = casters[i].gameObject.transform.position - Vector3.forward * 100.0f;

                        // calc an offset based on the position of the caster vs the camera in screen space
                        Vector3 screenOffset = currentCamera.WorldToScreenPoint(currentCamera.transform.position) - currentCamera.WorldToScreenPoint(casters[i].gameObject.transform.position);

                        // calc an offset based on the position of the caster vs the camera in world space
                        Vector3 worldOffset = currentCamera.transform.position - casters[i].gameObject.transform.position;

                        // position of the caster in viewport space
                        Vector3 viewportPosition = currentCamera.WorldToViewportPoint(casters[i].gameObject.transform.position);

                        // The local scale hides the field, so this.scale reads the public value;
                        // the sign flip matches UpdateMaterialsPublicProperties.
                        float skew = horizontalSkew * (flipY ? -1 : 1);
                        float scale = this.scale * (flipY ? -1 : 1);

                        _skewRenderer.SetParams(skew, scale, screenOffset, worldOffset, viewportPosition);
                    }

                    // Renders only this caster, the one object now on the Shadow layer, through
                    // SkewEffect into shadowTexture.
                    _skewCamera.Render();

                    // put layer back
                    casters[i].gameObject.layer = castersLayers[i];
                }
            }
        }

        // Cleared so the helper cameras do not keep hold of temporaries that OnRenderImage is
        // about to release.
        _skewCamera.targetTexture = null;
        _bgCamera.targetTexture = null;
    }

    // keep casters that are inside of the caster margin bounds
    bool CheckCasterBounds(GameCamera gameCamera, Renderer caster)
    {
        if (!filterCasters)
            return true;

        // While filtering is on, no caster passes without a GameCamera.
        if (gameCamera == null)
            return false;

        // Only x is tested: both horizontal edges of the bounds must lie within the GameCamera
        // viewport range widened by casterMargin. With viewportLeft 0, viewportRight 800 and
        // margin 100, a caster centred at 870 with extent 20 reaches 890, which is no more than
        // 900, so it passes; one centred at 890 reaches 910 and is dropped.
        Vector3 center = caster.bounds.center;
        Vector3 extents = caster.bounds.extents;

        bool left = center.x - extents.x >= gameCamera.viewportLeft - casterMargin;
        bool right = center.x + extents.x <= gameCamera.viewportRight + casterMargin;

        return left && right;
    }

    void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        // Runs after OnPreCull in the same frame. It applies colour and flip changes and also
        // resets the skew material's offsets to zero.
        CreateMaterialsIfNeeded();
        UpdateMaterialsPublicProperties();

        shadowShaderMaterial.SetTexture("_ShadowSource", shadowTexture);
        shadowShaderMaterial.SetTexture("_RenderSource", renderTexture);

        // The shadow material takes the main image as its source and combines it with the two
        // textures set above.
        Graphics.Blit(source, destination, shadowShaderMaterial);

        if (casters != null && casters.Count != 0)
        {
            RenderTexture.ReleaseTemporary(renderTexture);
            RenderTexture.ReleaseTemporary(skewTexture);
            RenderTexture.ReleaseTemporary(shadowTexture);
            // Dropped once released, so a later frame with no casters hands the composite none of
            // them.
            renderTexture = skewTexture = shadowTexture = null;
        }
    }

    void CreateMaterialsIfNeeded()
    {
        if (shadowShader == null)
        {
            shadowShader = Resources.Load<Shader>("ShadowEffect/ShadowShader");
        }
        if (shadowShaderMaterial == null)
        {
            shadowShaderMaterial = new Material(shadowShader);
            // Keeps the runtime material out of the hierarchy and out of saved scenes;
            // DestroyMaterials destroys it explicitly.
            shadowShaderMaterial.hideFlags = HideFlags.HideAndDontSave;

            UpdateMaterialsPublicProperties();
        }
    }

    void DestroyMaterials()
    {
        // Only the material instance is destroyed; the shader reference is just dropped, so
        // CreateMaterialsIfNeeded loads it again.
        DestroyImmediate(shadowShaderMaterial);

        shadowShader = null;
        shadowShaderMaterial = null;
    }

    void UpdateMaterialsPublicProperties()
    {
        if (shadowShaderMaterial)
        {
            shadowShaderMaterial.SetColor("_ShadowColor", shadowColor);

            if (_skewRenderer)
            {
                float skew = horizontalSkew * (flipY ? -1 : 1);
                float scale = this.scale * (flipY ? -1 : 1);

                // _offset is never reassigned and stays zero, so this passes zero offsets outside
                // the per-caster renders.
                _skewRenderer.SetParams(skew, scale, _offset, _offset, _offset);
            }

            // The shader receives the flip as an int, 1 when flipY is set and 0 otherwise.
            shadowShaderMaterial.SetInt("_FlipY", flipY ? 1 : 0);
        }
    }
}
