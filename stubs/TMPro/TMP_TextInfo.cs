// Stand-in for TMPro.TMP_TextInfo, TMP_LineInfo and Extents: the result of laying out a text.
using UnityEngine;

namespace TMPro
{
    public struct Extents
    {
        public Vector2 min;
        public Vector2 max;

        public Extents(Vector2 min, Vector2 max)
        {
            this.min = min;
            this.max = max;
        }
    }

    public struct TMP_LineInfo
    {
        // Left of the first character and bottom of the line to right of the last visible character and top of the line.
        public Extents lineExtents;
    }

    public class TMP_TextInfo
    {
        // Characters after rich-text tags are removed, spaces and line breaks included.
        public int characterCount;

        // Laid-out lines: the first lineCount entries of lineInfo.
        public int lineCount;

        // One entry per laid-out line.
        public TMP_LineInfo[] lineInfo = new TMP_LineInfo[0];
    }
}
