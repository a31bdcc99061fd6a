/*
 * Sets the darkness alpha of the current LevelObject to a configured value. The entity is used
 * only for the validity and condition checks, so the change is level-wide rather than per entity.
 */
using ni.game.based;
using ni.utils;
using ni.serialization;
using ni.game.logic.features;
using Callbacks;
using EditorEvents;

namespace ni.game.logic.actions
{
    public class ChangeDarknessAlphaAction : ActionBase
    {
        private float myAlpha;

        public override ActionBase createInstance()
        {
            return new ChangeDarknessAlphaAction();
        }

        public override void loadFromJson(JsonSerializer json)
        {
            base.loadFromJson(json);
            // A missing "alpha" key gives 0.
            myAlpha = json.getFloat("alpha", 0);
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
                LevelObject levelobject = LevelObject.getLevelObject();
                // With no current level object, the action completes without changing anything.
                if (levelobject != null)
                {
                    levelobject.setDarknessAlpha(myAlpha);
                }
            }
            complete();
        }
    }
}
