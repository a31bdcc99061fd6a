/*
 * Switches a named feature on or off for an entity through
 * GameObjectDescriptorManager.bindFeature, provided the entity is valid and the conditions pass.
 * The direction comes from the action name, since "bindFeature" and "unbindFeature" both map to
 * this class.
 */
using ni.utils;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.str;
using Callbacks;
using EditorEvents;

namespace ni.game.logic.actions
{
    public class BindFeatureAction : ActionBase
    {
        private bool myIsBind = true;
        private Str myFeatureName = null;

        public override ActionBase createInstance()
        {
            return new BindFeatureAction();
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            // Only the exact text "bindFeature" enables binding; any other name, including
            // "unbindFeature", unbinds.
            if (actionJson.getString("action", "") == "bindFeature")
            {
                myIsBind = true;
            }
            else
            {
                myIsBind = false;
            }

            myFeatureName = actionJson.getStr("featureName");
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
                // The same call serves both directions, with myIsBind selecting which.
                GameObjectDescriptorManager.bindFeature(entity, myFeatureName, myIsBind);
            }

            complete();
        }
    }
}
