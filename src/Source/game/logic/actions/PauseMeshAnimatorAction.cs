/*
 * Sets or clears the busy flag on an entity's animation component when conditions hold, then
 * completes at once.
 */
using ni.animation.mesh;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;
using Gameplay;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class PauseMeshAnimatorAction : ActionBase
    {
        private bool myIsPause;

        public override ActionBase createInstance() => new PauseMeshAnimatorAction();

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            Str action = actionJson.getStr("action");
            // Only the pause-action string sets the flag. Any other or missing value clears it, so
            // the same class handles both pausing and resuming.
            if (action == SystemStrings.str_pauseMeshAnimator)
            {
                myIsPause = true;
            }
            else
            {
                myIsPause = false;
            }
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            if (checkAllConditions(entity))
            {
                Gameplay.AnimationComponent updaterComp = entity.GetComponent<Gameplay.AnimationComponent>(Gameplay.AnimationComponent.TypeId);
                // The flag is handed straight to IsBusy, true for pause and false otherwise.
                updaterComp.IsBusy(myIsPause);
            }

            complete();
        }
    }
}
