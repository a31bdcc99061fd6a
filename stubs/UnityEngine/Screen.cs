// Stand-in for UnityEngine.Screen, Display, Cursor and CursorMode: a virtual screen (1920x1080 full screen unless SetResolution says otherwise, kept between starts) on a 1920x1080 display.
namespace UnityEngine
{
    public static class Screen
    {
        private const int DefaultWidth = 1920;
        private const int DefaultHeight = 1080;

        // as the Unity player, the screen's resolution and mode are kept with the PlayerPrefs (under its keys): the next start has them
        private const string WidthKey = "Screenmanager Resolution Width";
        private const string HeightKey = "Screenmanager Resolution Height";
        private const string FullScreenKey = "Screenmanager Is Fullscreen mode";

        public static int width
        {
            get { return PlayerPrefs.GetInt(WidthKey, DefaultWidth); }
        }

        public static int height
        {
            get { return PlayerPrefs.GetInt(HeightKey, DefaultHeight); }
        }

        // the standalone player's first start is full screen
        public static bool fullScreen
        {
            get { return PlayerPrefs.GetInt(FullScreenKey, 1) != 0; }
            set { PlayerPrefs.SetInt(FullScreenKey, value ? 1 : 0); }
        }

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            PlayerPrefs.SetInt(WidthKey, System.Math.Max(1, width));
            PlayerPrefs.SetInt(HeightKey, System.Math.Max(1, height));
            fullScreen = fullscreen;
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
