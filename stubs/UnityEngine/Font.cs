// Stand-in for UnityEngine.Font and the text enums FontStyle, TextAnchor, TextAlignment.
namespace UnityEngine
{
    // A font is known by its name only; no glyph data is loaded.
    public sealed class Font : Object
    {
        public Font()
        {
            name = string.Empty;
        }

        public Font(string name)
        {
            this.name = name;
        }
    }

    public enum FontStyle
    {
        Normal, Bold, Italic, BoldAndItalic
    }

    public enum TextAnchor
    {
        UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight
    }

    public enum TextAlignment
    {
        Left, Center, Right
    }
}
