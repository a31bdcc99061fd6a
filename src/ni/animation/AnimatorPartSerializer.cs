using ni.game.based;
using ni.serialization;

namespace ni.animation
{
    /// <summary>
    /// A part of a composite animator as written to an animator file (an item of the object's "parts"):
    /// name (the animator the part is made of), partName (its name inside the composite), partType.
    /// </summary>
    public class AnimatorPartSerializer
    {
        private readonly JsonSerializer mySerializer = new JsonSerializer();

        public AnimatorPartSerializer(string objectName, string partName, PartTypeEnum partType)
        {
            mySerializer.add("name", objectName);
            mySerializer.add("partName", partName);
            if (partType != PartTypeEnum.normal)
            {
                mySerializer.add("partType", partType.ToString());
            }
        }

        public JsonSerializer Serializer
        {
            get { return mySerializer; }
        }
    }
}
