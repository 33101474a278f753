// Stand-in for the engine's UnityEngine.Screen, Resolution, Cursor, SystemInfo and QualitySettings: a
// 1920x1080 display whose mode is kept in PlayerPrefs across runs, as the engine keeps it; nothing is shown.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString() => width + " x " + height + " @ " + refreshRate + "Hz";
    }

    public static class Screen
    {
        static int s_Width, s_Height;
        static bool s_FullScreen, s_Loaded;

        /// <summary>The mode is read again from PlayerPrefs (called between tests).</summary>
        internal static void Reset() { s_Loaded = false; }

        static void Load()
        {
            if (s_Loaded) return;
            s_Loaded = true;
            s_Width = PlayerPrefs.GetInt("Screenmanager Resolution Width", 1920);
            s_Height = PlayerPrefs.GetInt("Screenmanager Resolution Height", 1080);
            s_FullScreen = PlayerPrefs.GetInt("Screenmanager Fullscreen mode", 1) == 1;
        }

        public static int width { get { Load(); return s_Width; } }
        public static int height { get { Load(); return s_Height; } }

        public static bool fullScreen { get { Load(); return s_FullScreen; } set { SetResolution(width, height, value); } }

        /// <summary>
        /// A fixed list of six 60 Hz modes, unlike Unity, which lists the modes the display
        /// supports.
        /// </summary>
        public static Resolution[] resolutions => new[]
        {
            new Resolution { width = 1024, height = 768, refreshRate = 60 },
            new Resolution { width = 1280, height = 720, refreshRate = 60 },
            new Resolution { width = 1366, height = 768, refreshRate = 60 },
            new Resolution { width = 1600, height = 900, refreshRate = 60 },
            new Resolution { width = 1920, height = 1080, refreshRate = 60 },
            new Resolution { width = 2560, height = 1440, refreshRate = 60 },
        };

        /// <summary>
        /// The new mode takes effect at once here; in Unity it takes effect when the current frame
        /// ends.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Loaded = true;
            s_Width = width;
            s_Height = height;
            s_FullScreen = fullscreen;
            PlayerPrefs.SetInt("Screenmanager Resolution Width", width);
            PlayerPrefs.SetInt("Screenmanager Resolution Height", height);
            PlayerPrefs.SetInt("Screenmanager Fullscreen mode", fullscreen ? 1 : 0);
        }
    }

    public enum CursorMode { Auto = 0 }

    public static class Cursor
    {
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode) { }
    }

    public static class SystemInfo
    {
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
