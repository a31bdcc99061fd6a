/*
 * Stops or restarts an entity's mesh animation. loadFromJson sets the mode from the action's own
 * "action" name. When the conditions pass, process either halts the animator or plays it again at
 * its current sequence's frame rate.
 */
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "stopMeshAnimator" / "startMeshAnimator": stops or restarts the animation of the entity's mesh animator
    /// (restarting keeps the current sequence's speed).
    /// </summary>
    public class StopMeshAnimator : ActionBase
    {
        /// <summary>
        /// True only when the JSON action name equals str_stopMeshAnimator; any other name, or a
        /// missing one, means restart.
        /// </summary>
        private bool myIsStop;

        public override ActionBase createInstance()
        {
            return new StopMeshAnimator();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            Str action = actionJson.getStr("action");
            myIsStop = action == SystemStrings.str_stopMeshAnimator;
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                MeshAnimatorComponent meshAnimatorComponent = entity.get<MeshAnimatorComponent>(MeshAnimatorComponent.TypeId);
                // A missing component or animator leaves nothing to do; the action still
                // completes.
                MeshAnimator meshAnimator = meshAnimatorComponent == null ? null : meshAnimatorComponent.MeshAnimator;
                if (meshAnimator != null)
                {
                    if (myIsStop)
                    {
                        meshAnimator.playAnimation(false);
                    }
                    else
                    {
                        // The frame rate is truncated to int, so a sequence at 24.9 fps restarts
                        // at 24.
                        meshAnimator.playAnimation(true, (int) meshAnimator.getCurrentSequenceFPS());
                    }
                }
            }
            complete();
        }
    }
}
