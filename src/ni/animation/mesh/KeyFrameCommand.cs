/*
 * Turns items of a key frame's "commands" array into command objects and runs them on a part.
 * create reads the "command" string and builds the matching subclass with its extra value, or
 * returns null. doCommands runs a list of them in order on the part once the frame is reached, and
 * each command's serialize writes it back in the same shape. getAnimationComponent serves the
 * commands that act on the animation of the part's entity.
 */
using App.Trees;
using ni.game.based;
using ni.serialization;

namespace ni.animation.mesh
{
    /// <summary>
    /// Something a key frame does to its part when its frame is reached. JSON (an item of the key frame's
    /// "commands"): {"command":"play"|"stop"|"visible"|"invisible"|"fps"|"particle", ...}.
    /// </summary>
    public abstract class KeyFrameCommand
    {
        public const string CommandKey = "command";

        public abstract void doCommand(MeshAnimator owner, BaseObject part);

        public abstract void serialize(JsonSerializer serializer);

        public static void doCommands(MeshAnimator owner, BaseObject part, IndexedList<KeyFrameCommand> commands)
        {
            // Nothing runs for a missing list or for a part that is null or no longer alive.
            if (commands == null || part == null || !part.isAlive())
            {
                return;
            }
            for (int i = 0; i < commands.getSize(); i++)
            {
                KeyFrameCommand command = commands.get(i);
                // Null entries are skipped, so one null in the list does not stop the commands
                // after it.
                if (command != null)
                {
                    command.doCommand(owner, part);
                }
            }
        }

        /// <summary>the command an item of "commands" describes (null for an unknown one)</summary>
        public static KeyFrameCommand create(JsonSerializer serializer)
        {
            // A missing "command" reads as "", matches no case and falls through to null, as does
            // any unknown name.
            switch (serializer.getString(CommandKey, ""))
            {
                case PlayCommand.Name:
                    return new PlayCommand();
                case StopCommand.Name:
                    return new StopCommand();
                case VisibleCommand.VisibleName:
                    return new VisibleCommand(true);
                case VisibleCommand.InvisibleName:
                    return new VisibleCommand(false);
                case SetFPSCommand.Name:
                    // A missing "fps" falls back to the registry default. A missing "particle"
                    // below gives "", which ParticleCommand.doCommand then ignores.
                    return new SetFPSCommand(serializer.getInt(SetFPSCommand.FpsKey, AnimatorRegistry.DefaultFPS));
                case ParticleCommand.Name:
                    return new ParticleCommand(serializer.getString(ParticleCommand.ParticleKey, ""));
            }
            return null;
        }

        protected static Gameplay.AnimationComponent getAnimationComponent(BaseObject part)
        {
            // A part without an entity has no animation component; the play and stop commands
            // treat the null as nothing to do.
            if (part.getEntity() == null)
            {
                return null;
            }
            return part.getEntity().getComponent<Gameplay.AnimationComponent>(Gameplay.AnimationComponent.TypeId);
        }
    }
}
