/*
 * Turns the non-resource variables of this feature's changeVariables action into labels on the
 * bound entity, unless hideInPopup is set.
 */
using System.Collections.Generic;
using Application;
using EditorEvents;
using Gameplay;
using ni.game.logic.actions;
using ni.serialization;
using ni.utils.calc;

namespace ni.game.logic.features
{
    public class ReturnToBaseFeature: FeatureBase
    {
        private bool hideInPopup;

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);

            hideInPopup = json.getBool("hideInPopup", false);
        }

        public bool HideInPopup => hideInPopup;

        public override void bind(GameEntity entity)
        {
            base.bind(entity);

            if (hideInPopup)
            {
                return;
            }
            var changeVariablesAction = (ChangeVariablesAction)getActionByType(SystemStrings.str_changeVariables);
            List<CalcVarBase> changeVars = changeVariablesAction.myVariables;
            // Each variable not tagged as a resource adds its name as a label and fires
            // AddLabelActionEvent; an entity without a LabelComponent gets neither.
            for (int i = 0; i < changeVars.Count; i++)
            {
                if (!Game2.MainLogic.isVariableTagged(changeVars[i].getName(), SystemStrings.str_resource))
                {
                    var labelsComponent = entity.get<LabelComponent>(LabelComponent.TypeId);
                    
                    if (labelsComponent != null)
                    {
                        labelsComponent.AddLabel(changeVars[i].getName());
                        Game2.Events.fireEvent(new AddLabelActionEvent(changeVars[i].getName(), entity));
                    }
                }
            }
        }
    }
}
