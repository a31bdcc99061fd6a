/*
 * Sets the entity's name locale to myObjName, which comes from the base class, but only if no
 * locale is set yet. A locale, once set, is kept across later runs of this action.
 */
using ni.utils;
using ni.utils.str;
using ni.serialization;
using ni.game.logic.features;
using Callbacks;
using EditorEvents;
using Gameplay;

namespace ni.game.logic.actions
{
    public class ChangeObjNameLocale : ActionBase
    {
        public override ActionBase createInstance()
        {
            return new ChangeObjNameLocale();
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            if (!EntityUtils.isEntityValid(entity))
            {
                complete();
                return;
            }
            // With no name configured, the action completes without evaluating the conditions.
            if (myObjName != null)
            {
                if (checkAllConditions(entity))
                {
                    var objNameComponent = entity.getComponent<NameComponent>(NameComponent.TypeId);
                    // A non-empty existing locale is never overwritten here, so the first value
                    // written wins.
                    if(Str.isNullOrEmpty(objNameComponent.Locale))
                        objNameComponent.Locale = myObjName;
                }
            }
            complete();
        }
    }
}
