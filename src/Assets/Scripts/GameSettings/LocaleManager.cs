/*
 * Parses a tab-separated localization table into one string table per locale, then answers lookups
 * from whichever locale is selected. The first header cell is skipped; each further header cell
 * names a locale, and each data row holds a key followed by that key's text in each locale.
 * SetLocaleByKey runs Load on its first call, then hands the chosen locale to SetLocale, which
 * swaps in that table and fires LocaleChangedSignal. Translate and Lookup read only from the
 * selected table, so a locale must be chosen before they are called. Keys are stored and searched
 * lowercased, and a missing translation falls back to the key's own text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Application;
using Game;
using ni.events;
using ni.utils.str;
using UnityEngine;

namespace App.Events
{
    public class LocaleManager : ISpotEvents
    {
        /// <summary>
        /// Maps each accepted header cell to its locale object; Load fills it and SetLocaleByKey
        /// reads it.
        /// </summary>
        private readonly Dictionary<Str, ResourceCache> localesByKey = new();
        /// <summary>
        /// One table per locale, keyed by the lowercased key from the row's first cell.
        /// </summary>
        private readonly Dictionary<ResourceCache, Dictionary<Str, string>> stringsByLocale = new();

        public LocaleManager()
        {
            Game2.GetCoreLogger(LogCategories.Core)?.A("blue", "LocaleTSV is up");
        }

        /// <summary>
        /// current locale
        /// </summary>
        private ResourceCache currentLocale;

        public bool IsLoaded() => loaded;
        private bool loaded;

        /// <summary>
        /// choose locale
        /// </summary>
        /// <param name="key"></param>
        public void SetLocaleByKey(Str key)
        {
            // Parsing happens once; later calls reuse the tables. A key that matches no header
            // column makes the indexer throw KeyNotFoundException.
            if (!loaded) { Load(); loaded = true; }
            SetLocale(localesByKey[key]);
        }

        public ResourceCache CurrentLocale() => currentLocale;

        /// <summary>
        /// to_Lower
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public string Translate(string text)
        {
            // The text is lowercased before it becomes a key; if no Str comes back or the key is
            // not a valid localization key, the input is returned unchanged.
            var key = Str.get(text.ToLower());
            return key != null && key.isValidLocalizationKey() ? Lookup(key) : text;
        }

        /// <summary>
        /// by locKey
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public string Lookup(Str key)
        {
            // Tables hold lowercased keys, so the lookup lowercases too. A key with no entry
            // returns its own text, e.g. an absent "Menu_Play" gives back "Menu_Play".
            if (!key.isValidLocalizationKey()) { return key.String; }

            currentStrings.TryGetValue(key.toLower(), out var value);
            return value ?? key.String;
        }

        private static string ReadLocalizationText()
        {
            string text;
            // A file on disk takes precedence and is read as UTF-8; otherwise the text comes from
            // the bundled Unity resource.
            var file = new TextFile("Assets/DontCommit/Resources/Common/Config/Localization.txt");
            if (file.Exists()) { text = file.ReadAllWithEncoding(Encoding.UTF8); }
            else { text = ((TextAsset)UnityEngine.Resources.Load("Common/Config/Localization")).text; }
            return text;
        }

        /// <summary>
        /// parse TSV locale
        /// </summary>
        protected void Load()
        {
            stringsByLocale.Clear();
            localesByKey.Clear();

            // Rows are split only on CRLF pairs.
            var lines = ReadLocalizationText().Split(new[] { "\r\n" }, StringSplitOptions.None);
            var header = lines[0].Split('\t');

            var tables = new List<Dictionary<Str, string>>();
            // Empty header cells and repeated locales get no table; the tables list keeps the
            // header order of the locales it accepts.
            for (var column = 1; column < header.Length; column++)
            {
                var localeKey = Str.create(header[column]);
                var locale = new ResourceCache(localeKey);
                if (!string.IsNullOrEmpty(localeKey.String) && !stringsByLocale.ContainsKey(locale))
                {
                    var table = new Dictionary<Str, string>();
                    stringsByLocale.Add(locale, table);

                    tables.Add(table);
                    localesByKey.Add(localeKey, locale);
                }
            }

            //read data
            for (var row = 1; row < lines.Length; row++)
            {
                var cells = lines[row].Split('\t');

                for (var index = 0; index < tables.Count; index++)
                {
                    var key = Str.create(cells[0].Trim());
                    // When a key appears twice, the first row wins and later rows are logged and
                    // skipped for that table.
                    if (tables[index].ContainsKey(key.toLower()))
                    {
                        Game2.GetDebugLogger(LogCategories.Core)?.A("red", "Дубликат ключа локализации: " + key);
                        continue;
                    }

                    //tries preventing the crash occurring when a line lacks a locale, but is present in another (count of elements is less)
                    if (cells.Length <= index + 1)
                    {
                        Debug.LogError("missing locale entry: " + key);
                        tables[index].Add(key.toLower(), string.Empty);
                        continue;
                    }

                    var value = cells[index + 1];
                    tables[index].Add(key.toLower(), value);
                }
            }
        }

        /// <summary>
        /// Set current locale and fire event
        /// </summary>
        protected void SetLocale(ResourceCache locale)
        {
            // A locale that Load did not produce is ignored, and no event fires.
            if (!stringsByLocale.ContainsKey(locale)) { return; }

            currentLocale = locale;
            currentStrings = stringsByLocale[locale];
            Game2.GetCoreLogger(LogCategories.Core)?.A("blue", "LocaleChangedEvent (" + locale + ") fire");
            // The event fires after currentStrings is replaced, so listeners already read the new
            // table.
            LocaleChangedSignal.fire();
        }

        public void ExportLocale()
        {
            var strings = stringsByLocale[currentLocale];
            var file = new TextFile("Assets/exportLocale.txt");
            var builder = new StringBuilder();
            // The header row is fixed text naming a ru column, whichever locale is current; the
            // keys that follow are written in their stored lowercase form.
            builder.Append("LocalizationId\tru\n");
            foreach (var entry in strings)
            {
                builder.Append(entry.Key);
                builder.Append("\t");
                builder.Append(entry.Value);
                builder.Append("\n");
            }

            file.WriteAll(builder.ToString());
        }

        /// <summary>
        /// Set only by SetLocale; it stays null until a locale has been chosen.
        /// </summary>
        private Dictionary<Str, string> currentStrings;
    }
}
