using ni.serialization;
using ni.utils.str;

namespace ni.core
{
    /// <summary>
    /// A sound repeated on a level (an item of Config/LevelSounds "levelSounds"): while there are objects of the
    /// role (or with the gridground label), the sound of the audio set plays again and again after a random
    /// pause between repeatingTimeSigma and repeatingTimeMaxDelta ms, until the variable levelNumberVar reaches
    /// targetValue (0: the number of those objects).
    /// JSON keys: objectRole, gridgroundLabel, audioPath, levelNumberVar, targetValue, repeatingTimeSigma, repeatingTimeMaxDelta.
    /// </summary>
    public class LevelSoundData
    {
        public Str myObjectRole = Str.Empty;
        public Str myGridgroundLabel = Str.Empty;
        public Str myAudioPath = Str.Empty;
        public Str levelNumberVar = Str.Empty;
        public int targetValue;
        public int repeatingTimeSigma;
        public int repeatingTimeMaxDelta;

        public void unSerialize(JsonSerializer serializer)
        {
            myObjectRole = serializer.getStr("objectRole");
            myGridgroundLabel = serializer.getStr("gridgroundLabel");
            myAudioPath = serializer.getStr("audioPath");
            levelNumberVar = serializer.getStr("levelNumberVar");
            targetValue = serializer.getInt("targetValue", 0);
            repeatingTimeSigma = serializer.getInt("repeatingTimeSigma", 0);
            repeatingTimeMaxDelta = serializer.getInt("repeatingTimeMaxDelta", repeatingTimeSigma);
        }
    }
}
