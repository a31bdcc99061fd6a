// Stand-in for UnityEngine.Screen, Display, Cursor and CursorMode: a virtual screen (1920x1080 full screen unless SetResolution says otherwise) on a 1920x1080 display.
namespace UnityEngine
{
    public static class Screen
    {
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;

        private static int s_Width = DefaultWidth;
        private static int s_Height = DefaultHeight;

        public static int width
        {
            get { return s_Width; }
        }

        public static int height
        {
            get { return s_Height; }
        }

        // the standalone player starts full screen
        public static bool fullScreen { get; set; } = true;

        public static float dpi
        {
            get { return 96f; }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            s_Width = System.Math.Max(1, width);
            s_Height = System.Math.Max(1, height);
            fullScreen = fullscreen;
        }

        internal static void Reset()
        {
            s_Width = DefaultWidth;
            s_Height = DefaultHeight;
            fullScreen = true;
        }
    }

    // one display (the monitor): its size does not follow the screen's resolution
    public class Display
    {
        private static readonly Display s_Main = new Display();
        private static readonly Display[] s_Displays = { s_Main };

        private Display()
        {
        }

        public static Display main
        {
            get { return s_Main; }
        }

        public static Display[] displays
        {
            get { return s_Displays; }
        }

        public int systemWidth
        {
            get { return 1920; }
        }

        public int systemHeight
        {
            get { return 1080; }
        }
    }

    public enum CursorMode
    {
        Auto = 0,
        ForceSoftware = 1
    }

    public static class Cursor
    {
        // nothing shows a cursor here
        public static void SetCursor(Texture2D texture, Vector2 hotspot, CursorMode cursorMode)
        {
        }
    }
}
