// Stand-in for the engine's UnityEngine.Camera: an orthographic camera centred on its transform's
// position, with exact screen/world/viewport conversions; it keeps its settings and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public enum RenderingPath { UsePlayerSettings = -1, Forward = 1 }

    public class Camera : Behaviour
    {
        static readonly List<Camera> enabledCameras = new List<Camera>();

        public bool orthographic = true;
        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public float depth;
        public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
        public RenderTexture targetTexture;
        /// <summary>Normalized viewport rectangle on the screen.</summary>
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        /// <summary>The first enabled camera on an active object tagged "MainCamera".</summary>
        public static Camera main
        {
            get
            {
                enabledCameras.RemoveAll(c => c == null);
                foreach (Camera c in enabledCameras)
                    if (c.isActiveAndEnabled && c.gameObject.tag == "MainCamera")
                        return c;
                return null;
            }
        }

        void OnEnable()
        {
            if (!enabledCameras.Exists(c => ReferenceEquals(c, this)))
                enabledCameras.Add(this);
        }

        void OnDisable() => enabledCameras.RemoveAll(c => ReferenceEquals(c, this));

        float PixelX => rect.x * Screen.width;
        float PixelY => rect.y * Screen.height;
        float PixelW => rect.width * Screen.width;
        float PixelH => rect.height * Screen.height;

        public int pixelWidth => (int)System.Math.Round(PixelW);
        public int pixelHeight => (int)System.Math.Round(PixelH);
        public float aspect => PixelH == 0f ? 1f : PixelW / PixelH;

        // Half the visible world height and width.
        float HalfH => orthographicSize;
        float HalfW => orthographicSize * aspect;

        /// <summary>
        /// The projection here is always orthographic and ignores the camera's rotation, whatever
        /// orthographic holds; Unity projects in perspective when orthographic is false and applies
        /// the whole transform.
        /// </summary>
        public Vector3 WorldToViewportPoint(Vector3 p)
        {
            Vector3 c = transform.position;
            return new Vector3((p.x - c.x) / (2f * HalfW) + 0.5f, (p.y - c.y) / (2f * HalfH) + 0.5f, p.z - c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = WorldToViewportPoint(p);
            return new Vector3(PixelX + v.x * PixelW, PixelY + v.y * PixelH, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            Vector3 c = transform.position;
            float vx = PixelW == 0f ? 0.5f : (s.x - PixelX) / PixelW;
            float vy = PixelH == 0f ? 0.5f : (s.y - PixelY) / PixelH;
            return new Vector3(c.x + (vx - 0.5f) * 2f * HalfW, c.y + (vy - 0.5f) * 2f * HalfH, c.z + s.z);
        }

        /// <summary>Copies the other camera's settings, transform and layer (not enabled).</summary>
        public void CopyFrom(Camera other)
        {
            orthographic = other.orthographic;
            orthographicSize = other.orthographicSize;
            backgroundColor = other.backgroundColor;
            clearFlags = other.clearFlags;
            cullingMask = other.cullingMask;
            depth = other.depth;
            renderingPath = other.renderingPath;
            targetTexture = other.targetTexture;
            rect = other.rect;
            transform.position = other.transform.position;
            transform.rotation = other.transform.rotation;
            gameObject.layer = other.gameObject.layer;
        }

        /// <summary>Nothing is drawn.</summary>
        public void Render() { }
    }
}
