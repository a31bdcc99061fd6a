/*
 * Stores a configured description text in the entity's WorkStateComponent variables under the
 * str_descriptionText key, when the entity is valid and the conditions pass.
 */
using ni.utils;
using ni.serialization;
using ni.utils.str;
using ni.game.logic.features;
using Callbacks;
using EditorEvents;
using Gameplay;

namespace ni.game.logic.actions
{
    public class ChangeDescriptionAction : ActionBase
    {
        private Str myDescription;

        public override ActionBase createInstance()
        {
            return new ChangeDescriptionAction();
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            // Read once at load time. Each run writes this same value again, replacing whatever
            // the variable held.
            myDescription = json.getStr("description");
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
                entity.getComponent<WorkStateComponent>(WorkStateComponent.TypeId).Vars.set(SystemStrings.str_descriptionText, myDescription);
            }
            complete();
        }
    }
}
