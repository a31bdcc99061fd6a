using ni.serialization;
using ni.utils.str;

namespace taltedex.ui.extra
{
    /// <summary>
    /// The music tracks of the extra box: track names under Extra/Audio/Mp3/ and Extra/Audio/Bin/,
    /// read from the "file" field of each item of the "music" array of Config/extraContent.
    /// </summary>
    public static class ExtraMusicFileNames
    {
        private static readonly Str str_configPath = Str.create("Config/extraContent");

        public static Str[] Get()
        {
            JsonSerializer.Array music = JsonSerializer.createFromTextFile(str_configPath).getArray("music");
            if (music == null)
            {
                return new Str[0];
            }

            Str[] names = new Str[music.size()];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = music.getItem(i).getStr("file");
            }
            return names;
        }
    }
}
