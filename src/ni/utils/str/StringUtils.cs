using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Application;
using ni.game.logic;
using ni.utils.math;
using UnityEngine;

namespace ni.utils.str
{
    public static class StringUtils
    {
        /// <summary>
        /// Colour from "RRGGBB" or "RRGGBBAA" hex, with or without a leading '#'.
        /// An empty or null text gives white (the neutral tint).
        /// </summary>
        public static Color fromHex(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return Color.white;
            }

            string digits = hex.Trim();
            if (digits.StartsWith("#", StringComparison.Ordinal))
            {
                digits = digits.Substring(1);
            }

            if (digits.Length != 6 && digits.Length != 8)
            {
                throw new FormatException("Wrong hex colour: \"" + hex + "\" (RRGGBB or RRGGBBAA expected)");
            }

            float r = parseHexByte(digits, 0, hex) / 255f;
            float g = parseHexByte(digits, 2, hex) / 255f;
            float b = parseHexByte(digits, 4, hex) / 255f;
            float a = digits.Length == 8 ? parseHexByte(digits, 6, hex) / 255f : 1f;
            return new Color(r, g, b, a);
        }

        /// <summary>Colour as "RRGGBBAA" (upper case, no '#'); fromHex reads it back.</summary>
        public static string toHex(Color color)
        {
            return toHexByte(color.r) + toHexByte(color.g) + toHexByte(color.b) + toHexByte(color.a);
        }

        /// <summary>Vector3 from "x,y,z" (en-us numbers); an empty text gives zero.</summary>
        public static Vector3 stringToVector3(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return Vector3.zero;
            }

            string[] parts = text.Split(',');
            if (parts.Length != 3)
            {
                throw new FormatException("Wrong vector: \"" + text + "\" (x,y,z expected)");
            }

            return new Vector3(
                NIMathUtils.ParseToFloat(parts[0].Trim()),
                NIMathUtils.ParseToFloat(parts[1].Trim()),
                NIMathUtils.ParseToFloat(parts[2].Trim()));
        }

        /// <summary>Vector3 as "x,y,z" (invariant numbers); stringToVector3 reads it back.</summary>
        public static string fromVector3(Vector3 value)
        {
            return value.x.ToString(CultureInfo.InvariantCulture) + ","
                + value.y.ToString(CultureInfo.InvariantCulture) + ","
                + value.z.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Integer for display. When Configuration "UseDigitGrouping" is on, thousands are separated by the
        /// localized "%digit_grouping_symbol%" (no grouping while that key has no translation).
        /// </summary>
        public static string formatInt(int value)
        {
            string digits = value.ToString(CultureInfo.InvariantCulture);
            if (!Configuration.GetUseDigitGrouping())
            {
                return digits;
            }

            Str key = SystemStrings.str_digitGroupingSymbolKey;
            string symbol = Game2.Platform.Lookup(key);
            if (string.IsNullOrEmpty(symbol) || symbol == key.String)
            {
                return digits;
            }

            int start = value < 0 ? 1 : 0;
            int count = digits.Length - start;
            if (count <= 3)
            {
                return digits;
            }

            StringBuilder builder = new StringBuilder(digits.Length + (count / 3) * symbol.Length);
            builder.Append(digits, 0, start);
            int firstGroup = count % 3 == 0 ? 3 : count % 3;
            builder.Append(digits, start, firstGroup);
            for (int i = start + firstGroup; i < digits.Length; i += 3)
            {
                builder.Append(symbol);
                builder.Append(digits, i, 3);
            }
            return builder.ToString();
        }

        /// <summary>A boxed number (int, long, float, double: a variable value) shown as formatInt of its integer part.</summary>
        public static string formatAsInt(object value)
        {
            return formatInt(TypeConvert.asInt(value));
        }

        /// <summary>Milliseconds as "MM:SS" (minutes are not wrapped at an hour; negative gives "00:00").</summary>
        public static string millisecondsToMMSSTimeString(int milliseconds)
        {
            int totalSeconds = Math.Max(0, milliseconds) / 1000;
            int minutes = totalSeconds / 60;
            int seconds = totalSeconds % 60;
            return minutes.ToString("00", CultureInfo.InvariantCulture) + ":" + seconds.ToString("00", CultureInfo.InvariantCulture);
        }

        /// <summary>The localization key of a name: "name" gives "%name%"; a text already wrapped in '%' is kept.</summary>
        public static string asLocalizationKey(string name)
        {
            if (name != null && name.Length > 2 && name[0] == '%' && name[name.Length - 1] == '%')
            {
                return name;
            }

            return "%" + name + "%";
        }

        /// <summary>The text with only the first occurrence of what replaced; unchanged when absent.</summary>
        public static string replaceFirst(string source, string what, string with)
        {
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(what))
            {
                return source;
            }

            int index = source.IndexOf(what, StringComparison.Ordinal);
            if (index < 0)
            {
                return source;
            }

            return source.Substring(0, index) + with + source.Substring(index + what.Length);
        }

        /// <summary>Index of the first upper-case letter at or after start, or -1.</summary>
        public static int indexOfCapitalLetter(string text, int start)
        {
            if (text == null)
            {
                return -1;
            }

            for (int i = Math.Max(0, start); i < text.Length; i++)
            {
                if (char.IsUpper(text[i]))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The parts of a camel-case name that start with a capital: "houseBigRed" gives ["Big", "Red"].
        /// The lower-case prefix is left out; a name without capitals gives an empty array.
        /// </summary>
        public static string[] splitByCapitals(string text)
        {
            List<string> parts = new List<string>();
            int start = indexOfCapitalLetter(text, 0);
            while (start != -1)
            {
                int next = indexOfCapitalLetter(text, start + 1);
                int end = next == -1 ? text.Length : next;
                parts.Add(text.Substring(start, end - start));
                start = next;
            }
            return parts.ToArray();
        }

        private static int parseHexByte(string digits, int index, string source)
        {
            int value;
            if (!int.TryParse(digits.Substring(index, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                throw new FormatException("Wrong hex colour: \"" + source + "\"");
            }
            return value;
        }

        private static string toHexByte(float channel)
        {
            int value = Mathf.RoundToInt(Mathf.Clamp01(channel) * 255f);
            return value.ToString("X2", CultureInfo.InvariantCulture);
        }
    }
}
