// Stand-in for UnityEngine.Application and RuntimePlatform: paths from PlayerHost.DataPath.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16,
        WebGLPlayer = 17
    }

    public static class Application
    {
        public static string dataPath
        {
            get { return PlayerHost.DataPath; }
        }

        /// <summary>
        /// This is the same folder as dataPath here, whereas Unity gives a separate writable
        /// per-user folder.
        /// </summary>
        public static string persistentDataPath
        {
            get { return PlayerHost.DataPath; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (System.OperatingSystem.IsWindows())
                {
                    return RuntimePlatform.WindowsPlayer;
                }
                return System.OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
            }
        }

        public static string productName
        {
            get { return "Taltedex"; }
        }

        // kept only: the host sets the pace of frames
        public static int targetFrameRate { get; set; } = -1;

        internal static void Reset()
        {
            targetFrameRate = -1;
        }
    }
}
