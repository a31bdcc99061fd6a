// Stand-in for UnityEngine.QualitySettings: holds the quality values it is given.
namespace UnityEngine
{
    public sealed class QualitySettings : Object
    {
        public static int vSyncCount { get; set; } = 1;
    }
}
