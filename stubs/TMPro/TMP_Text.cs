// Stand-in for TMPro.TMP_Text: text settings kept as given, and a simple fixed-advance layout for bounds and line extents.
//
// Layout model (documented stand-in, not TMP's font metrics):
// - one "unit" is fontSize * UnitsPerPoint (TextMeshPro in world space: 0.1, so fontSize 10 gives lines about 1.2 units high;
//   TextMeshProUGUI on a canvas: 1, i.e. canvas pixels);
// - every character advances 0.5 unit (space too; a tab is 4 spaces), plus characterSpacing/100 unit, plus wordSpacing/100
//   unit after a space; a sprite tag is one character 1 unit wide;
// - a line is 1.2 unit high; consecutive lines are further apart by lineSpacing/100 unit;
// - '\n' (and <br>) breaks lines; with enableWordWrapping and a rect width > 0, lines wrap on spaces at the rect width
//   (a word longer than the width is broken between characters); trailing spaces do not count in a line's width;
// - with overflowMode Ellipsis or Truncate and a rect height > 0, lines that do not fit are dropped (at least one stays);
//   Ellipsis ends the last kept line with '…';
// - rich-text tags (<b>, <color=…>, <#rrggbb>, <size=…>, …) are removed and do not change sizes;
// - lines are placed in the rect of the RectTransform (around its pivot) according to alignment: Top/Capline at the top,
//   Middle/Midline centred, Bottom/Baseline at the bottom; Left/Justified/Flush at the left, Center/Geometry centred, Right at the right.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : MaskableGraphic
    {
        private const float k_CharAdvance = 0.5f;
        private const float k_LineHeight = 1.2f;
        private const char k_Ellipsis = '\u2026';

        private static readonly HashSet<string> s_RichTextTags = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "b", "i", "u", "s", "color", "size", "font", "font-weight", "material", "sprite", "align", "alpha", "cspace",
            "mspace", "voffset", "line-height", "line-indent", "indent", "margin", "margin-left", "margin-right", "mark",
            "nobr", "noparse", "page", "pos", "space", "width", "style", "lowercase", "uppercase", "smallcaps", "allcaps",
            "link", "sup", "sub", "br", "rotate", "gradient", "strikethrough", "underline"
        };

        private string m_Text = string.Empty;
        private TMP_FontAsset m_FontAsset;
        private Material m_SharedMaterial;

        private LayoutKey m_LayoutKey;
        private Layout m_Layout;

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value; }
        }

        // Never null: without a font asset TMP uses its default one.
        public TMP_FontAsset font
        {
            get { return m_FontAsset ?? TMP_FontAsset.defaultFontAsset; }
            set
            {
                if (ReferenceEquals(m_FontAsset, value))
                {
                    return;
                }
                m_FontAsset = value;
                m_SharedMaterial = null;
            }
        }

        // The font's shared material unless another one was assigned.
        public Material fontSharedMaterial
        {
            get { return m_SharedMaterial ?? font.material; }
            set { m_SharedMaterial = value; }
        }

        public float fontSize { get; set; } = 36f;

        /// <summary>
        /// Stored only; this layout ignores styles, while in TMP styles such as Bold or UpperCase
        /// change the glyphs and their widths.
        /// </summary>
        public FontStyles fontStyle { get; set; } = FontStyles.Normal;

        public TextAlignmentOptions alignment { get; set; } = TextAlignmentOptions.TopLeft;

        public bool enableWordWrapping { get; set; } = true;

        /// <summary>
        /// Stored only; this layout always uses fontSize as set, where TMP would fit the size
        /// between its auto-size limits.
        /// </summary>
        public bool enableAutoSizing { get; set; }

        public bool autoSizeTextContainer { get; set; }

        public TextOverflowModes overflowMode { get; set; } = TextOverflowModes.Overflow;

        public float lineSpacing { get; set; }

        public float wordSpacing { get; set; }

        public float characterSpacing { get; set; }

        /// <summary>
        /// Not used by this layout; TMP hides the characters beyond this count.
        /// </summary>
        public int maxVisibleCharacters { get; set; } = 99999;

        // Local-space box around the laid-out lines of text (empty text: a zero box at the origin).
        public Bounds bounds
        {
            get { return GetLayout(m_Text).bounds; }
        }

        public TMP_TextInfo textInfo
        {
            get { return GetLayout(m_Text).textInfo; }
        }

        // Lays out the given string with the current settings, without changing text.
        public TMP_TextInfo GetTextInfo(string text)
        {
            return GetLayout(text).textInfo;
        }

        /// <summary>
        /// Both arguments are ignored and only the cached layout is rebuilt, whereas TMP
        /// regenerates the text mesh.
        /// </summary>
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            m_Layout = null;
            GetLayout(m_Text);
        }

        // Padding only matters to the drawn mesh; nothing is drawn.
        public void UpdateMeshPadding()
        {
        }

        // Size of a text unit relative to fontSize (see the header).
        internal virtual float UnitsPerPoint
        {
            get { return 1f; }
        }

        private Layout GetLayout(string source)
        {
            LayoutKey key = new LayoutKey
            {
                text = source ?? string.Empty,
                fontSize = fontSize,
                unitsPerPoint = UnitsPerPoint,
                lineSpacing = lineSpacing,
                wordSpacing = wordSpacing,
                characterSpacing = characterSpacing,
                wrap = enableWordWrapping,
                overflow = overflowMode,
                alignment = alignment,
                rect = GetLayoutRect()
            };
            if (m_Layout == null || !key.Equals(m_LayoutKey))
            {
                m_Layout = ComputeLayout(key);
                m_LayoutKey = key;
            }
            return m_Layout;
        }

        private Rect GetLayoutRect()
        {
            RectTransform rt = rectTransform;
            if (rt == null)
            {
                return new Rect(0f, 0f, 0f, 0f);
            }
            Rect rect = rt.rect;
            if (rect.width != 0f || rect.height != 0f)
            {
                return rect;
            }
            Vector2 size = rt.sizeDelta;
            Vector2 pivot = rt.pivot;
            return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
        }

        private struct Glyph
        {
            public char character;
            public float advance;
            public bool isSpace;
            public bool isLineBreak;
        }

        private struct Line
        {
            public List<Glyph> glyphs;
            public float width;
        }

        private sealed class Layout
        {
            public TMP_TextInfo textInfo;
            public Bounds bounds;
        }

        private struct LayoutKey : IEquatable<LayoutKey>
        {
            public string text;
            public float fontSize;
            public float unitsPerPoint;
            public float lineSpacing;
            public float wordSpacing;
            public float characterSpacing;
            public bool wrap;
            public TextOverflowModes overflow;
            public TextAlignmentOptions alignment;
            public Rect rect;

            public bool Equals(LayoutKey other)
            {
                return text == other.text && fontSize == other.fontSize && unitsPerPoint == other.unitsPerPoint
                    && lineSpacing == other.lineSpacing && wordSpacing == other.wordSpacing
                    && characterSpacing == other.characterSpacing && wrap == other.wrap && overflow == other.overflow
                    && alignment == other.alignment && rect.x == other.rect.x && rect.y == other.rect.y
                    && rect.width == other.rect.width && rect.height == other.rect.height;
            }
        }

        private static Layout ComputeLayout(LayoutKey key)
        {
            float unit = key.fontSize * key.unitsPerPoint;
            List<Glyph> glyphs = Parse(key.text, unit, key.characterSpacing * 0.01f * unit, key.wordSpacing * 0.01f * unit);

            List<Line> lines = BreakLines(glyphs, key.wrap ? key.rect.width : 0f);

            float lineHeight = k_LineHeight * unit;
            float lineGap = key.lineSpacing * 0.01f * unit;
            if ((key.overflow == TextOverflowModes.Ellipsis || key.overflow == TextOverflowModes.Truncate)
                && key.rect.height > 0f && lines.Count > 1)
            {
                int maxLines = Math.Max(1, (int)Math.Floor((key.rect.height + lineGap + 1e-4f) / (lineHeight + lineGap)));
                if (lines.Count > maxLines)
                {
                    lines.RemoveRange(maxLines, lines.Count - maxLines);
                    if (key.overflow == TextOverflowModes.Ellipsis)
                    {
                        lines[maxLines - 1] = AddEllipsis(lines[maxLines - 1], unit, key.characterSpacing * 0.01f * unit,
                            key.wrap ? key.rect.width : 0f);
                    }
                }
            }

            TMP_TextInfo info = new TMP_TextInfo();
            info.characterCount = glyphs.Count;
            info.lineCount = lines.Count;
            info.lineInfo = new TMP_LineInfo[lines.Count];

            int horizontal = (int)key.alignment & 0xFF;
            int vertical = (int)key.alignment & 0xFF00;
            Rect rect = key.rect;
            float blockHeight = lines.Count * lineHeight + Math.Max(0, lines.Count - 1) * lineGap;
            float top;
            if (vertical == 512 || vertical == 4096)
            {
                top = (rect.y + rect.y + rect.height) * 0.5f + blockHeight * 0.5f;
            }
            else if (vertical == 1024 || vertical == 2048)
            {
                top = rect.y + blockHeight;
            }
            else
            {
                top = rect.y + rect.height;
            }

            Layout layout = new Layout();
            bool any = false;
            Vector3 min = new Vector3(0f, 0f, 0f);
            Vector3 max = new Vector3(0f, 0f, 0f);
            for (int i = 0; i < lines.Count; i++)
            {
                float width = lines[i].width;
                float left;
                if ((horizontal & 2) != 0 || (horizontal & 32) != 0)
                {
                    left = rect.x + rect.width * 0.5f - width * 0.5f;
                }
                else if ((horizontal & 4) != 0)
                {
                    left = rect.x + rect.width - width;
                }
                else
                {
                    left = rect.x;
                }
                float lineTop = top - i * (lineHeight + lineGap);
                Extents extents = new Extents(new Vector2(left, lineTop - lineHeight), new Vector2(left + width, lineTop));
                info.lineInfo[i].lineExtents = extents;

                if (!any)
                {
                    min = new Vector3(extents.min.x, extents.min.y, 0f);
                    max = new Vector3(extents.max.x, extents.max.y, 0f);
                    any = true;
                }
                else
                {
                    min = new Vector3(Math.Min(min.x, extents.min.x), Math.Min(min.y, extents.min.y), 0f);
                    max = new Vector3(Math.Max(max.x, extents.max.x), Math.Max(max.y, extents.max.y), 0f);
                }
            }

            layout.textInfo = info;
            layout.bounds = new Bounds(
                new Vector3((min.x + max.x) * 0.5f, (min.y + max.y) * 0.5f, 0f),
                new Vector3(max.x - min.x, max.y - min.y, 0f));
            return layout;
        }

        // Text to glyphs: rich-text tags removed, '\r' dropped, <br> as a line break, <sprite> as one wide character.
        private static List<Glyph> Parse(string text, float unit, float charSpacing, float wordSpacing)
        {
            List<Glyph> glyphs = new List<Glyph>(text.Length);
            bool noParse = false;
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (c == '<')
                {
                    int close = text.IndexOf('>', i + 1);
                    if (close > i)
                    {
                        string tagName = GetTagName(text.Substring(i + 1, close - i - 1), out bool closing);
                        if (noParse)
                        {
                            if (closing && string.Equals(tagName, "noparse", StringComparison.OrdinalIgnoreCase))
                            {
                                noParse = false;
                                i = close + 1;
                                continue;
                            }
                        }
                        else if (tagName != null)
                        {
                            if (!closing && string.Equals(tagName, "noparse", StringComparison.OrdinalIgnoreCase))
                            {
                                noParse = true;
                            }
                            else if (!closing && string.Equals(tagName, "br", StringComparison.OrdinalIgnoreCase))
                            {
                                glyphs.Add(new Glyph { character = '\n', isLineBreak = true });
                            }
                            else if (!closing && string.Equals(tagName, "sprite", StringComparison.OrdinalIgnoreCase))
                            {
                                glyphs.Add(new Glyph { character = '\uFFFC', advance = unit + charSpacing });
                            }
                            i = close + 1;
                            continue;
                        }
                    }
                }

                if (c == '\r')
                {
                    i++;
                    continue;
                }
                if (c == '\n')
                {
                    glyphs.Add(new Glyph { character = c, isLineBreak = true });
                }
                else if (c == '\t')
                {
                    glyphs.Add(new Glyph { character = c, isSpace = true, advance = 4f * (k_CharAdvance * unit + charSpacing + wordSpacing) });
                }
                else if (c == ' ' || c == '\u00A0' || c == '\u2009' || c == '\u3000')
                {
                    glyphs.Add(new Glyph { character = c, isSpace = true, advance = k_CharAdvance * unit + charSpacing + wordSpacing });
                }
                else
                {
                    glyphs.Add(new Glyph { character = c, advance = k_CharAdvance * unit + charSpacing });
                }
                i++;
            }
            return glyphs;
        }

        // The tag's name if the text between '<' and '>' is a rich-text tag TMP knows, else null.
        private static string GetTagName(string inner, out bool closing)
        {
            closing = inner.StartsWith("/", StringComparison.Ordinal);
            string body = closing ? inner.Substring(1) : inner;
            if (body.Length == 0)
            {
                return null;
            }
            if (body[0] == '#')
            {
                return "color";
            }
            int end = 0;
            while (end < body.Length && body[end] != '=' && body[end] != ' ')
            {
                end++;
            }
            string name = body.Substring(0, end);
            return s_RichTextTags.Contains(name) ? name : null;
        }

        private static List<Line> BreakLines(List<Glyph> glyphs, float wrapWidth)
        {
            List<Line> lines = new List<Line>();
            if (glyphs.Count == 0)
            {
                return lines;
            }

            List<Glyph> current = new List<Glyph>();
            int i = 0;
            while (i < glyphs.Count)
            {
                Glyph g = glyphs[i];
                if (g.isLineBreak)
                {
                    lines.Add(MakeLine(current));
                    current = new List<Glyph>();
                    i++;
                    continue;
                }
                if (wrapWidth > 0f && !g.isSpace && current.Count > 0
                    && MeasureVisible(current) + TrailingSpaceWidth(current) + g.advance > wrapWidth + 1e-4f)
                {
                    int lastSpace = current.FindLastIndex(x => x.isSpace);
                    if (lastSpace >= 0 && current.FindIndex(x => !x.isSpace) < lastSpace)
                    {
                        // break after the last word that fits; the word being built moves to the next line
                        List<Glyph> rest = current.GetRange(lastSpace + 1, current.Count - lastSpace - 1);
                        current.RemoveRange(lastSpace + 1, current.Count - lastSpace - 1);
                        lines.Add(MakeLine(current));
                        current = rest;
                    }
                    else
                    {
                        // a single word wider than the line: break between characters
                        lines.Add(MakeLine(current));
                        current = new List<Glyph>();
                    }
                    continue;
                }
                if (g.isSpace && current.Count == 0 && lines.Count > 0 && !glyphs[i - 1].isLineBreak)
                {
                    // a space where a wrapped line breaks is not carried to the next line
                    i++;
                    continue;
                }
                current.Add(g);
                i++;
            }
            lines.Add(MakeLine(current));
            return lines;
        }

        private static Line MakeLine(List<Glyph> glyphs)
        {
            return new Line { glyphs = glyphs, width = MeasureVisible(glyphs) };
        }

        // Width without the trailing spaces.
        private static float MeasureVisible(List<Glyph> glyphs)
        {
            int last = glyphs.FindLastIndex(x => !x.isSpace);
            float width = 0f;
            for (int i = 0; i <= last; i++)
            {
                width += glyphs[i].advance;
            }
            return width;
        }

        private static float TrailingSpaceWidth(List<Glyph> glyphs)
        {
            float width = 0f;
            for (int i = glyphs.Count - 1; i >= 0 && glyphs[i].isSpace; i--)
            {
                width += glyphs[i].advance;
            }
            return width;
        }

        private static Line AddEllipsis(Line line, float unit, float charSpacing, float wrapWidth)
        {
            List<Glyph> glyphs = new List<Glyph>(line.glyphs);
            Glyph ellipsis = new Glyph { character = k_Ellipsis, advance = k_CharAdvance * unit + charSpacing };
            while (glyphs.Count > 0 && glyphs[glyphs.Count - 1].isSpace)
            {
                glyphs.RemoveAt(glyphs.Count - 1);
            }
            while (wrapWidth > 0f && glyphs.Count > 0 && MeasureVisible(glyphs) + ellipsis.advance > wrapWidth + 1e-4f)
            {
                glyphs.RemoveAt(glyphs.Count - 1);
            }
            glyphs.Add(ellipsis);
            return MakeLine(glyphs);
        }
    }
}
