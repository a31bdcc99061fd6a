/*
 * Shows or hides an entity. The mode is fixed by the constructor flag and carried into clones by
 * createInstance. When the conditions pass, process toggles the entity's mesh animator and fires
 * an EntityShowHideEvent carrying the same flag.
 */
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;
using ni.game.logic.features;
using ni.utils;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "show" / "hide": shows or hides the entity's mesh animator and fires EntityShowHideEvent.
    /// </summary>
    public class ShowHideAction : ActionBase
    {
        private readonly bool myIsShow;

        public ShowHideAction(bool isShow)
        {
            myIsShow = isShow;
        }

        public override ActionBase createInstance()
        {
            // The clone keeps the same mode, since the flag is readonly and set only through the
            // constructor.
            return new ShowHideAction(myIsShow);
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
                if (meshAnimatorComponent != null && meshAnimatorComponent.MeshAnimator != null)
                {
                    meshAnimatorComponent.MeshAnimator.setActive(myIsShow);
                }
                // The event fires even when the entity has no mesh animator to toggle.
                Game2.Events.fireEvent(new EntityShowHideEvent(entity, myIsShow));
            }
            complete();
        }
    }
}
