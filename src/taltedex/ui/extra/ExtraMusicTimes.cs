using ni.serialization;
using ni.utils.str;

namespace taltedex.ui.extra
{
    /// <summary>
    /// The shown length of each music track of the extra box, in the order of ExtraMusicFileNames:
    /// the "time" field (text as shown, e.g. "2:35") of each item of the "music" array of Config/extraContent.
    /// </summary>
    public static class ExtraMusicTimes
    {
        private static readonly Str str_configPath = Str.create("Config/extraContent");

        public static string[] Get()
        {
            JsonSerializer.Array music = JsonSerializer.createFromTextFile(str_configPath).getArray("music");
            if (music == null)
            {
                return new string[0];
            }

            string[] times = new string[music.size()];
            for (int i = 0; i < times.Length; i++)
            {
                times[i] = music.getItem(i).getString("time", "");
            }
            return times;
        }
    }
}
