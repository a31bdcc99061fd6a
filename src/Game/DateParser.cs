/*
 * Parses HTTP-style date strings into local time. It first reduces the text to the form "dd MMM
 * yyyy HH:mm:ss GMT": it drops a trailing parenthesised comment and a leading three-letter
 * weekday, and replaces a numeric or US named zone with GMT while remembering its offset. It then
 * pads a one-digit day, widens a two-digit year, parses exactly, applies the remembered offset and
 * converts to local time. The zone table and the en-us culture are built once in the static
 * constructor.
 */
using System;
using System.Collections;
using System.Globalization;
using ni.utils.math;

namespace Game {

    public static class DateParser {

        private static readonly Hashtable timeZoneOffsets;

        private static readonly CultureInfo culture;

        static DateParser() {
            timeZoneOffsets = new Hashtable();
            culture = new CultureInfo("en-us");
            timeZoneOffsets["EST"] = -5;
            timeZoneOffsets["EDT"] = -4;
            timeZoneOffsets["CST"] = -6;
            timeZoneOffsets["CDT"] = -5;
            timeZoneOffsets["MST"] = -7;
            timeZoneOffsets["MDT"] = -6;
            timeZoneOffsets["PST"] = -8;
            timeZoneOffsets["PDT"] = -7;
        }

        public static DateTime ParseHttpDate(string value) {
            int hours, minutes, lastSpace;
            string[] parts;
            bool changed;
            DateTime result;
            if (value.EndsWith(")")) {
                // Only a comment at the very end is removed: "… GMT (UTC)" becomes "… GMT".
                int commentStart = value.LastIndexOf("(");
                if (commentStart >= 0) {
                    value = value.Substring(0, commentStart).Trim();
                }
            }

            // Strips a leading "Tue," only when exactly three letters precede the comma.
            if (value.IndexOf(",") == 3 && char.IsLetter(value, 0) && char.IsLetter(value, 1) && char.IsLetter(value, 2)) {
                value = value.Substring(4).Trim();
            }

            hours = 0;
            minutes = 0;
            // The zone is taken as the last space-separated token; a token that is neither signed
            // nor in the table is left for ParseExact to match against the literal GMT.
            lastSpace = value.LastIndexOf(' ');
            if (lastSpace >= 0) {
                string zone = value.Substring(lastSpace + 1);
                if (zone[0] == '+' || zone[0] == '-') {
                    // The sign is inverted because the offset is added back to reach GMT. For
                    // "-0130", hours = 1 and minutes = 30, so 10:00 becomes 11:30.
                    int sign = zone[0] == '-' ? 1 : -1;
                    hours = NIMathUtils.ParseToInt(zone.Substring(1, 2)) * sign;
                    minutes = NIMathUtils.ParseToInt(zone.Substring(3, 2)) * sign;
                    value = value.Substring(0, lastSpace + 1) + "GMT";
                } else if (timeZoneOffsets[zone] != null) {
                    // For named zones the table value is negated the same way, so "EST" (-5) adds
                    // 5 hours.
                    hours = -(int)timeZoneOffsets[zone];
                    value = value.Substring(0, lastSpace + 1) + "GMT";
                }
            }

            parts = value.Split(' ');
            changed = false;
            // "5 Mar 2024 …" becomes "05 Mar 2024 …" so the "dd" pattern matches.
            if (parts.Length >= 1 && parts[0].Length == 1) {
                parts[0] = "0" + parts[0];
                changed = true;
            }

            if (parts.Length >= 3 && parts[2].Length == 2) {
                // A year of "24" is parsed with the "yy" pattern, so the culture's calendar picks
                // the century before the four-digit year replaces it.
                parts[2] = DateTime.ParseExact(parts[2], "yy", culture).Year.ToString();
                changed = true;
            }

            if (changed) {
                value = String.Join(" ", parts);
            }

            result = DateTime.ParseExact(value, "dd MMM yyyy HH':'mm':'ss 'GMT'", culture);
            result = result.AddHours(hours);
            result = result.AddMinutes(minutes);
            // ParseExact returns an Unspecified kind, which ToLocalTime treats as UTC; that
            // matches the GMT-normalised value.
            return result.ToLocalTime();
        }

    }
}
