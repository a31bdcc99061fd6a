// Stand-in for UnityEngine.LayerMask: layer names (Unity's built-in layers; the game's own layers are unknown here) and masks.
namespace UnityEngine
{
    public struct LayerMask
    {
        /// <summary>
        /// Project-defined layer names give -1 here, unlike Unity.
        /// </summary>
        private static readonly string[] s_BuiltinLayers = { "Default", "TransparentFX", "Ignore Raycast", null, "Water", "UI" };

        // -1 for a name no layer has, as in Unity
        public static int NameToLayer(string layerName)
        {
            for (int i = 0; i < s_BuiltinLayers.Length; i++)
            {
                if (s_BuiltinLayers[i] != null && s_BuiltinLayers[i] == layerName)
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
