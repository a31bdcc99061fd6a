/*
 * Calls MarkReady on the animation component of the part's entity when the key frame is reached; a
 * part whose entity has no such component is left unchanged.
 */
using ni.game.based;
using ni.serialization;

namespace ni.animation.mesh
{
    /// <summary>key frame command: the part's animation runs (from its key frame on)</summary>
    public class PlayCommand : KeyFrameCommand
    {
        public const string Name = "play";

        public override void doCommand(MeshAnimator owner, BaseObject part)
        {
            Gameplay.AnimationComponent animation = getAnimationComponent(part);
            if (animation != null)
            {
                animation.MarkReady();
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add(CommandKey, Name);
        }
    }
}
