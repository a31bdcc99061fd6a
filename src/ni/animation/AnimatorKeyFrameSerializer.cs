using ni.serialization;
using ni.utils.str;

namespace ni.animation
{
    /// <summary>
    /// A key frame of a composite sequence as written to an animator file (what KeyFrame.unSerialize reads):
    /// frame, part, sequence, camera, "tweens" (parameter items, e.g. {"z":..}) and "commands" ({"command":..}).
    /// </summary>
    public class AnimatorKeyFrameSerializer
    {
        private readonly JsonSerializer mySerializer = new JsonSerializer();
        private readonly JsonSerializer.Array myTweens;
        private readonly JsonSerializer.Array myCommands;

        public AnimatorKeyFrameSerializer(int frame, Str part, Str sequence, int camera)
        {
            mySerializer.add("frame", frame);
            mySerializer.add("part", part ?? Str.Empty);
            mySerializer.add("sequence", sequence ?? Str.Empty);
            mySerializer.add("camera", camera);
            myTweens = mySerializer.addArray("tweens", null);
            myCommands = mySerializer.addArray("commands", null);
        }

        public JsonSerializer Serializer
        {
            get { return mySerializer; }
        }

        public JsonSerializer.Array Tweens
        {
            get { return myTweens; }
        }

        public JsonSerializer.Array Commands
        {
            get { return myCommands; }
        }
    }
}
