/*
 * Changes the frame rate of the part's current sequence when the key frame is reached. Only a part
 * that is itself a MeshAnimator and has a current sequence is changed, and a rate of zero or less
 * is ignored, though serialize still writes it.
 */
using ni.game.based;
using ni.serialization;

namespace ni.animation.mesh
{
    /// <summary>key frame command: the part (a mesh animator) plays its current sequence at another speed</summary>
    public class SetFPSCommand : KeyFrameCommand
    {
        public const string Name = "fps";
        public const string FpsKey = "fps";

        private readonly int myFPS;

        public SetFPSCommand(int fps)
        {
            myFPS = fps;
        }

        public override void doCommand(MeshAnimator owner, BaseObject part)
        {
            MeshAnimator animator = part as MeshAnimator;
            if (animator != null && myFPS > 0 && animator.getCurrentSequence() != null)
            {
                animator.setCurrentSequenceFPS(myFPS);
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add(CommandKey, Name);
            serializer.add(FpsKey, myFPS);
        }
    }
}
