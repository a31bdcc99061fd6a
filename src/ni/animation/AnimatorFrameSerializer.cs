using ni.serialization;

namespace ni.animation
{
    /// <summary>
    /// One frame of a sequence as written to an animator file (the keys AnimatorRegistry.readFrame reads):
    /// px, py (pivot), w, h (size), u, v (atlas position), cu, cv (atlas size), r (rotated),
    /// sw, sh (source size), sx, sy (trim offset in the source).
    /// </summary>
    public class AnimatorFrameSerializer
    {
        public float PX { get; set; }
        public float PY { get; set; }
        public float W { get; set; }
        public float H { get; set; }
        public float U { get; set; }
        public float V { get; set; }
        public float CU { get; set; }
        public float CV { get; set; }
        public bool Rotated { get; set; }
        public float SW { get; set; }
        public float SH { get; set; }
        public float SX { get; set; }
        public float SY { get; set; }

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("px", PX);
            serializer.add("py", PY);
            serializer.add("w", W);
            serializer.add("h", H);
            serializer.add("u", U);
            serializer.add("v", V);
            serializer.add("cu", CU);
            serializer.add("cv", CV);
            if (Rotated)
            {
                serializer.add("r", 1);
            }
            if (SW != 0f || SH != 0f)
            {
                serializer.add("sw", SW);
                serializer.add("sh", SH);
                serializer.add("sx", SX);
                serializer.add("sy", SY);
            }
        }
    }
}
