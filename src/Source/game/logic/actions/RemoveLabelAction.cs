/*
 * Removes a label from an entity's label component, then completes. The target is the processed
 * entity, or, when the action target is the by-var string, the entity stored in its work-state
 * variables under the var name.
 */
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using ni.utils.str;

namespace ni.game.logic.actions
{
    public class RemoveLabelAction: ActionBase
    {
        Str myVar;
        Str myActionTarget;
        Str myLabel;

        public override ActionBase createInstance() => new RemoveLabelAction();

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            myVar = actionJson.getStr("var");
            myActionTarget = actionJson.getStr("actionTarget");
            myLabel = actionJson.getStr("label");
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
                EditorEvents.GameEntity target = null;
                // Any other actionTarget, including none, targets the processed entity.
                if (myActionTarget == SystemStrings.str_byVar)
                {
                    Gameplay.WorkStateComponent component = entity.GetComponent<Gameplay.WorkStateComponent>(Gameplay.WorkStateComponent.TypeId);
                    if (component != null)
                    {
                        // The as-cast gives null when the variable holds something other than an
                        // entity, and then no label is removed.
                        target = component.Vars.Get(myVar) as EditorEvents.GameEntity;
                    }
                }
                else
                {
                    target = entity;
                }

                if (target != null)
                {
                    Gameplay.LabelComponent component = target.GetComponent<Gameplay.LabelComponent>(Gameplay.LabelComponent.TypeId);
                    // A target without a label component is skipped.
                    if (component != null)
                        component.RemoveLabel(myLabel);
                }
            }

            complete();
        }
    }
}
