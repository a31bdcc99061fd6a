using ni.serialization;

namespace ni.animation
{
    /// <summary>
    /// A sequence of an animator object as written to an animator file (an item of the object's "sequences"):
    /// name ("seq" or "seq/camera"), fps, compositeFrameCount, "frames", "keyframes".
    /// Made apart from its object: AnimatorObjectSerializer.addSequence puts it into the object.
    /// </summary>
    public class AnimatorSequenceSerializer
    {
        private readonly JsonSerializer mySerializer;

        public AnimatorSequenceSerializer(AnimatorObjectSerializer owner, string name, int fps)
        {
            mySerializer = new JsonSerializer();
            mySerializer.add("name", name);
            mySerializer.add("fps", fps);
            CopyCamera = -1;
        }

        /// <summary>wraps a sequence item already in the object's "sequences" (written by an importer)</summary>
        internal AnimatorSequenceSerializer(JsonSerializer existing)
        {
            mySerializer = existing;
            CopyCamera = -1;
        }

        public JsonSerializer Serializer
        {
            get { return mySerializer; }
        }

        /// <summary>full name: "seq" or "seq/camera"</summary>
        public string Name
        {
            get { return mySerializer.getString("name", ""); }
        }

        /// <summary>the name without the camera</summary>
        public string ShortName
        {
            get
            {
                string name = Name;
                int slash = name.IndexOf('/');
                return slash < 0 ? name : name.Substring(0, slash);
            }
        }

        /// <summary>the camera of a "seq/camera" sequence, -1 for a sequence without cameras</summary>
        public int Camera
        {
            get
            {
                string name = Name;
                int slash = name.IndexOf('/');
                int camera;
                if (slash >= 0 && int.TryParse(name.Substring(slash + 1), out camera))
                {
                    return camera;
                }
                return -1;
            }
        }

        public int FPS
        {
            get { return mySerializer.getInt("fps", AnimatorRegistry.DefaultFPS); }
        }

        public JsonSerializer.Array Frames
        {
            get
            {
                JsonSerializer.Array frames = mySerializer.getArray("frames");
                if (frames == null)
                {
                    frames = mySerializer.addArray("frames", null);
                }
                return frames;
            }
        }

        /// <summary>the camera this camera sequence was copied from by the importer (-1: an original)</summary>
        public int CopyCamera { get; set; }

        /// <summary>the importer made the missing cameras of this sequence from this one</summary>
        public bool NeedProcessMissedCameras { get; set; }

        public void addFrame(AnimatorFrameSerializer frame)
        {
            frame.serialize(Frames.addItem());
        }

        public void setCompositeFrameCount(int count)
        {
            mySerializer.add("compositeFrameCount", count);
        }

        public void addKeyFrame(AnimatorKeyFrameSerializer keyFrame)
        {
            JsonSerializer.Array keyFrames = mySerializer.getArray("keyframes");
            if (keyFrames == null)
            {
                keyFrames = mySerializer.addArray("keyframes", null);
            }
            keyFrames.addItem(keyFrame.Serializer);
        }
    }
}
