// Stand-in for the engine's Application: the folders the game reads and writes, and Quit.
using System;
using System.IO;

namespace UnityEngine
{
    public static class Application
    {
        static string dataFolder;

        // A folder of the user's; a test or the host can point it elsewhere.
        public static string persistentDataPath
        {
            get
            {
                if (dataFolder == null)
                    dataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "street-patrol");
                Directory.CreateDirectory(dataFolder);
                return dataFolder;
            }
            set { dataFolder = value; PlayerPrefs.Unload(); Screen.Reset(); }
        }

        public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

        public static bool runInBackground { get; set; }

        public static bool isQuitting { get; private set; }

        public static event Action quitting;

        public static void Quit()
        {
            isQuitting = true;
            quitting?.Invoke();
        }

        internal static void Reset() { isQuitting = false; }
    }
}
