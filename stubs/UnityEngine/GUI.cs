// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout, GUIStyle, GUIContent...): calls are accepted, nothing is drawn.
using System;

namespace UnityEngine
{
    public class GUI
    {
        // The tint for what GUI calls draw; kept so callers can save and restore it.
        public static Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public static void Label(Rect position, string text, GUIStyle style)
        {
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }
    }

    // No one can click in a console host: buttons report no click and toggles keep the value they are given.
    public class GUILayout
    {
        public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return false;
        }

        public static bool Toggle(bool value, string text, GUIStyle style, params GUILayoutOption[] options)
        {
            return value;
        }

        public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
        {
            return value;
        }

        public static void Label(string text, GUIStyle style, params GUILayoutOption[] options)
        {
        }

        public static GUILayoutOption MaxWidth(float maxWidth)
        {
            return new GUILayoutOption();
        }
    }

    public class GUIStyle
    {
        // The size a style uses when fontSize is left at 0.
        private const int DefaultFontSize = 13;

        public int fontSize { get; set; }

        public GUIStyleState normal { get; set; } = new GUIStyleState();

        // A plain measure without font data: each character is 0.55 of the font size wide, each line 1.2 of it high.
        public Vector2 CalcSize(GUIContent content)
        {
            int size = fontSize > 0 ? fontSize : DefaultFontSize;
            string text = content?.text ?? string.Empty;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.TrimEnd('\r').Length);
            }
            return new Vector2(longest * size * 0.55f, lines.Length * size * 1.2f);
        }
    }

    public class GUIStyleState
    {
        public Color textColor { get; set; }
    }

    public class GUIContent
    {
        public GUIContent()
        {
            text = string.Empty;
        }

        public GUIContent(string text)
        {
            this.text = text;
        }

        public string text { get; set; }
    }

    public sealed class GUILayoutOption
    {
        internal GUILayoutOption()
        {
        }
    }

    // The clipboard lives in memory for the run.
    public class GUIUtility
    {
        public static string systemCopyBuffer { get; set; } = string.Empty;
    }
}
