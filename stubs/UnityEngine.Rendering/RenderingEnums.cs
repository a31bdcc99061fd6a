// Stand-in for the UnityEngine.Rendering enums (BlendMode, CompareFunction, UVChannelFlags).
namespace UnityEngine.Rendering
{
    /// <summary>
    /// Blend factor, comparison function and UV channel flag enums.
    /// </summary>
    public enum BlendMode
    {
        Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6,
        DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10
    }

    public enum CompareFunction
    {
        Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8
    }

    [System.Flags]
    public enum UVChannelFlags
    {
        UV0 = 1, UV1 = 2, UV2 = 4, UV3 = 8
    }
}
