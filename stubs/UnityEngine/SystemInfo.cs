// Stand-in for UnityEngine.SystemInfo, DeviceType and OperatingSystemFamily: the host machine as .NET sees it; the graphics device is the null device (nothing is drawn).
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum DeviceType
    {
        Unknown = 0,
        Handheld = 1,
        Console = 2,
        Desktop = 3
    }

    public enum OperatingSystemFamily
    {
        Other = 0,
        MacOSX = 1,
        Windows = 2,
        Linux = 3
    }

    public static class SystemInfo
    {
        private static string s_DeviceUniqueIdentifier;

        // stable for this machine and user
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (s_DeviceUniqueIdentifier == null)
                {
                    byte[] hash = System.Security.Cryptography.SHA1.HashData(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                    s_DeviceUniqueIdentifier = Convert.ToHexString(hash).ToLowerInvariant();
                }
                return s_DeviceUniqueIdentifier;
            }
        }

        public static string deviceName
        {
            get { return Environment.MachineName; }
        }

        public static string deviceModel
        {
            // Gives the OS architecture (such as X64), whereas Unity gives the device's model
            // name.
            get { return RuntimeInformation.OSArchitecture.ToString(); }
        }

        public static DeviceType deviceType
        {
            get { return DeviceType.Desktop; }
        }

        public static string graphicsDeviceVendor
        {
            get { return string.Empty; }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static GraphicsDeviceType graphicsDeviceType
        {
            get { return GraphicsDeviceType.Null; }
        }

        public static string graphicsDeviceVersion
        {
            get { return "NULL 1.0 [1.0]"; }
        }

        public static int graphicsMemorySize
        {
            get { return 0; }
        }

        public static int graphicsShaderLevel
        {
            get { return 0; }
        }

        public static bool graphicsMultiThreaded
        {
            get { return false; }
        }

        public static int maxTextureSize
        {
            get { return 16384; }
        }

        public static OperatingSystemFamily operatingSystemFamily
        {
            get
            {
                if (OperatingSystem.IsWindows())
                {
                    return OperatingSystemFamily.Windows;
                }
                if (OperatingSystem.IsMacOS())
                {
                    return OperatingSystemFamily.MacOSX;
                }
                return OperatingSystem.IsLinux() ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
            }
        }

        public static string operatingSystem
        {
            get { return RuntimeInformation.OSDescription; }
        }

        public static string processorType
        {
            // Gives the process architecture (such as X64), not the processor's name that Unity
            // reports.
            get { return RuntimeInformation.ProcessArchitecture.ToString(); }
        }

        public static int processorCount
        {
            get { return Environment.ProcessorCount; }
        }

        // MHz; not known to .NET
        public static int processorFrequency
        {
            get { return 0; }
        }

        // MB
        public static int systemMemorySize
        {
            // Gives the memory the .NET garbage collector counts as available, which a container
            // or process limit can lower, rather than the installed memory Unity reports.
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }
    }
}
