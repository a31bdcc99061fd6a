/*
 * One class serves both the "visible" and "invisible" commands: its flag chooses both the name
 * serialize writes and the visibility given to the part. The part's Visible setter is called only
 * when the value differs, so a part that already matches is not touched.
 */
using ni.game.based;
using ni.serialization;

namespace ni.animation.mesh
{
    /// <summary>key frame command: the part is shown ("visible") or hidden ("invisible")</summary>
    public class VisibleCommand : KeyFrameCommand
    {
        public const string VisibleName = "visible";
        public const string InvisibleName = "invisible";

        private readonly bool myVisible;

        public VisibleCommand(bool visible)
        {
            myVisible = visible;
        }

        public bool IsVisible
        {
            get { return myVisible; }
        }

        public override void doCommand(MeshAnimator owner, BaseObject part)
        {
            if (part.Visible != myVisible)
            {
                part.Visible = myVisible;
            }
        }

        public override void serialize(JsonSerializer serializer)
        {
            serializer.add(CommandKey, myVisible ? VisibleName : InvisibleName);
        }
    }
}
