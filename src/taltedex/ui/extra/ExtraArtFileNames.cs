using ni.serialization;
using ni.utils.str;

namespace taltedex.ui.extra
{
    /// <summary>
    /// The concept art of the extra box: file names under Extra/Textures/ArtBig/&lt;locale&gt;/,
    /// read from the "art" array (strings) of Config/extraContent.
    /// </summary>
    public static class ExtraArtFileNames
    {
        private static readonly Str str_configPath = Str.create("Config/extraContent");

        public static string[] Get()
        {
            JsonSerializer.Array art = JsonSerializer.createFromTextFile(str_configPath).getArray("art");
            if (art == null)
            {
                return new string[0];
            }

            string[] names = new string[art.size()];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = art.getNode(i).Value;
            }
            return names;
        }
    }
}
