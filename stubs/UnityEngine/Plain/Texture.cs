// Stand-in for the engine's textures (Texture, Texture2D, RenderTexture) and Graphics: blank placeholders; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum RenderTextureFormat { Default = 7 }

    public class Texture : Object
    {
        protected int m_Width, m_Height;

        protected Texture() { }
    }

    public class Texture2D : Texture
    {
        readonly Dictionary<long, Color> m_Pixels = new Dictionary<long, Color>();

        public Texture2D(int width, int height) { m_Width = width; m_Height = height; }

        // Coordinates are clamped to the texture, as with the engine's clamp wrap mode.
        long Key(int x, int y)
        {
            x = Mathf.Clamp(x, 0, System.Math.Max(0, m_Width - 1));
            y = Mathf.Clamp(y, 0, System.Math.Max(0, m_Height - 1));
            return ((long)y << 32) | (uint)x;
        }

        public Color GetPixel(int x, int y) => m_Pixels.TryGetValue(Key(x, y), out Color c) ? c : Color.clear;
    }

    public class RenderTexture : Texture
    {
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>
        /// Always a new texture here; Unity hands back pooled ones, which ReleaseTemporary returns
        /// to the pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0,
            RenderTextureFormat format = RenderTextureFormat.Default) =>
            new RenderTexture(width, height, depthBuffer, format);

        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public static class Graphics
    {
        /// <summary>
        /// Draws nothing into dest, unlike Unity, which renders source into it through the
        /// material.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1) { }
    }
}
