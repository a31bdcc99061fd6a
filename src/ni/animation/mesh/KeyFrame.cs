using System.Collections.Generic;
using App.Trees;
using ni.game.based;
using ni.serialization;
using ni.utils.str;

namespace ni.animation.mesh
{
    /// <summary>
    /// A key frame of a composite animation: at frame myFrame of its sequence the part myPartName takes the values
    /// of myTweenParameters (moving on towards the values of the part's next key frame on the frames between),
    /// plays its sequence mySequence and gets myCommands (play, stop, visible, ...).
    /// JSON (an item of a sequence's "keyframes"): frame, part, sequence, camera, "tweens":[{...}], "commands":[{"command":...}].
    /// </summary>
    public class KeyFrame
    {
        public const int DefaultCamera = 6;

        public int myFrame;
        public int myCamera = DefaultCamera;
        public BaseObject myPart;
        public Str myPartName = Str.Empty;
        public Str mySequence = Str.Empty;
        public List<KeyParameter> myTweenParameters;
        public IndexedList<KeyFrameCommand> myCommands;

        // tweens towards the part's next key frame, built on first use, dropped by _reset
        // (and built again when the key frames of the sequence or this frame changed)
        private List<TweenParam> myTweens;
        private int myTweensFrame;
        private int myTweensKeyFramesCount;

        public void addTweenParameters(KeyParameter parameter)
        {
            if (myTweenParameters == null)
            {
                myTweenParameters = new List<KeyParameter>();
            }
            myTweenParameters.Add(parameter);
            _reset();
        }

        public void clearTweenParameters()
        {
            if (myTweenParameters != null)
            {
                myTweenParameters.Clear();
            }
            _reset();
        }

        /// <summary>drops the depth from the transform values (parts forced up keep their own depth)</summary>
        public void removeZKeyParameter()
        {
            if (myTweenParameters == null)
            {
                return;
            }
            for (int i = myTweenParameters.Count - 1; i >= 0; i--)
            {
                KeyParameter.TransformParameter transform = myTweenParameters[i] as KeyParameter.TransformParameter;
                if (transform != null && transform.HasZ)
                {
                    transform.removeZ();
                    if (transform.isEmpty())
                    {
                        myTweenParameters.RemoveAt(i);
                    }
                }
            }
            _reset();
        }

        /// <summary>the part of the composite this key frame drives (found by name when not known yet)</summary>
        public BaseObject getPart(MeshAnimator owner)
        {
            if (myPart == null && owner != null && !Str.isNullOrEmpty(myPartName))
            {
                myPart = owner.getPart(myPartName);
            }
            return myPart;
        }

        /// <summary>
        /// The tweens of this key frame: from its values at its frame towards the values of the next key frame
        /// of the same part (the key frame with the smallest later frame in allKeyFrames). runTween(frame)
        /// applies them for a frame of that span.
        /// </summary>
        public List<TweenParam> process(MeshAnimator owner, IndexedList<KeyFrame> allKeyFrames, KeyFrame self, int index, bool gameplayTime)
        {
            int keyFramesCount = allKeyFrames != null ? allKeyFrames.getSize() : 0;
            if (myTweens != null && myTweensFrame == myFrame && myTweensKeyFramesCount == keyFramesCount)
            {
                return myTweens;
            }
            myTweens = null;

            BaseObject part = getPart(owner);
            if (part == null)
            {
                return null;
            }

            KeyFrame next = null;
            if (allKeyFrames != null)
            {
                for (int i = 0; i < allKeyFrames.getSize(); i++)
                {
                    KeyFrame other = allKeyFrames.get(i);
                    if (other == null || other == self || other.myFrame <= myFrame || other.myPartName != myPartName)
                    {
                        continue;
                    }
                    if (next == null || other.myFrame < next.myFrame)
                    {
                        next = other;
                    }
                }
            }

            myTweens = new List<TweenParam>();
            myTweensFrame = myFrame;
            myTweensKeyFramesCount = keyFramesCount;
            if (!Str.isNullOrEmpty(mySequence))
            {
                myTweens.Add(new SequenceParam(part, mySequence, myFrame));
            }
            if (myTweenParameters != null)
            {
                for (int i = 0; i < myTweenParameters.Count; i++)
                {
                    KeyParameter parameter = myTweenParameters[i];
                    KeyParameter nextParameter = next != null ? next.findParameter(parameter.GetType()) : null;
                    int toFrame = nextParameter != null ? next.myFrame : myFrame;
                    myTweens.Add(new TweenParam(part, parameter, nextParameter, myFrame, toFrame));
                }
            }
            return myTweens;
        }

        /// <summary>the tweens built by process (null before)</summary>
        public List<TweenParam> getTweens()
        {
            return myTweens;
        }

        /// <summary>forgets the built tweens (the key frames of the sequence or the parts changed)</summary>
        public void _reset()
        {
            myTweens = null;
        }

        private KeyParameter findParameter(System.Type type)
        {
            if (myTweenParameters == null)
            {
                return null;
            }
            for (int i = 0; i < myTweenParameters.Count; i++)
            {
                if (myTweenParameters[i].GetType() == type)
                {
                    return myTweenParameters[i];
                }
            }
            return null;
        }

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("frame", myFrame);
            serializer.add("part", myPartName ?? Str.Empty);
            serializer.add("sequence", mySequence ?? Str.Empty);
            serializer.add("camera", myCamera);

            JsonSerializer.Array tweens = serializer.addArray("tweens", null);
            if (myTweenParameters != null)
            {
                for (int i = 0; i < myTweenParameters.Count; i++)
                {
                    if (!myTweenParameters[i].isEmpty())
                    {
                        myTweenParameters[i].serialize(tweens.addItem());
                    }
                }
            }

            JsonSerializer.Array commands = serializer.addArray("commands", null);
            if (myCommands != null)
            {
                for (int i = 0; i < myCommands.getSize(); i++)
                {
                    KeyFrameCommand command = myCommands.get(i);
                    if (command != null)
                    {
                        command.serialize(commands.addItem());
                    }
                }
            }
        }

        public void unSerialize(JsonSerializer serializer)
        {
            myFrame = serializer.getInt("frame", 0);
            myPartName = serializer.getStr("part");
            mySequence = serializer.getStr("sequence");
            myCamera = serializer.getInt("camera", DefaultCamera);
            myPart = null;

            myTweenParameters = new List<KeyParameter>();
            JsonSerializer.Array tweens = serializer.getArray("tweens");
            if (tweens != null)
            {
                for (int i = 0; i < tweens.size(); i++)
                {
                    KeyParameter.unSerialize(tweens.getItem(i), myTweenParameters);
                }
            }

            myCommands = new IndexedList<KeyFrameCommand>(8);
            JsonSerializer.Array commands = serializer.getArray("commands");
            if (commands != null)
            {
                for (int i = 0; i < commands.size(); i++)
                {
                    KeyFrameCommand command = KeyFrameCommand.create(commands.getItem(i));
                    if (command != null)
                    {
                        myCommands.add(command);
                    }
                }
            }
            _reset();
        }

        /// <summary>
        /// One value change of a key frame over the frames from its key frame to the part's next key frame
        /// (or only at its own frame when there is none).
        /// </summary>
        public class TweenParam
        {
            protected readonly BaseObject myPart;
            protected readonly int myFromFrame;
            private readonly int myToFrame;
            private readonly KeyParameter myFrom;
            private readonly KeyParameter myTo;

            public TweenParam(BaseObject part, KeyParameter from, KeyParameter to, int fromFrame, int toFrame)
            {
                myPart = part;
                myFrom = from;
                myTo = to;
                myFromFrame = fromFrame;
                myToFrame = toFrame;
            }

            /// <summary>applies the value for that frame of the sequence when the frame lies in the span</summary>
            public virtual void runTween(int frame)
            {
                if (frame < myFromFrame || frame > myToFrame || myPart == null || !myPart.isAlive())
                {
                    return;
                }
                float t = myToFrame > myFromFrame ? (float)(frame - myFromFrame) / (myToFrame - myFromFrame) : 0f;
                if (t >= 1f && myTo != null)
                {
                    myTo.apply(myPart, null, 0f);
                    return;
                }
                myFrom.apply(myPart, myTo, t);
            }
        }

        /// <summary>at its key frame the part (a mesh animator) plays the key frame's sequence</summary>
        private class SequenceParam : TweenParam
        {
            private readonly Str mySequenceName;

            public SequenceParam(BaseObject part, Str sequenceName, int frame)
                : base(part, null, null, frame, frame)
            {
                mySequenceName = sequenceName;
            }

            public override void runTween(int frame)
            {
                if (frame != myFromFrame)
                {
                    return;
                }
                MeshAnimator animator = myPart as MeshAnimator;
                if (animator == null || !animator.isAlive() || animator.getSequenceIndex(mySequenceName) < 0)
                {
                    return;
                }
                if (animator.getCurrentSequence() == null || animator.getCurrentSequenceName(false) != mySequenceName)
                {
                    animator.setSequence(mySequenceName, SequenceSwitchType.Force);
                }
            }
        }
    }
}
