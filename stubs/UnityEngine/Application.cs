// Stand-in for Unity's Application and Screen: a desktop player; Quit only raises a flag the host reads.
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whatever machine runs the code.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
        public static int targetFrameRate { get; set; } = -1;

        // Host-facing: set once the game asked to quit.
        public static bool QuitRequested { get; private set; }
        public static void Quit() { QuitRequested = true; }

        public static string persistentDataPath
        {
            get
            {
                string dir = System.Environment.GetEnvironmentVariable("GAME_SAVE_DIR");
                if (string.IsNullOrEmpty(dir)) { dir = Path.Combine(Directory.GetCurrentDirectory(), "save"); }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        internal static void Reset() { QuitRequested = false; targetFrameRate = -1; }
    }

    public struct Resolution
    {
        public int width;
        public int height;
        public int refreshRate;
        public override string ToString() { return width + " x " + height + " @ " + refreshRate + "Hz"; }
    }

    public static class Screen
    {
        private static Resolution s_current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };
        private static int s_width = 1920, s_height = 1080;

        public static int width { get { return s_width; } }
        public static int height { get { return s_height; } }
        public static bool fullScreen { get; private set; } = true;
        public static Resolution currentResolution { get { return s_current; } }
        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_width = width;
            s_height = height;
            fullScreen = fullscreen;
        }
    }
}
