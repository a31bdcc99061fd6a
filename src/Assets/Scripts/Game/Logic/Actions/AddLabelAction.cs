/*
 * Adds a configured label to an entity's LabelComponent and then fires AddLabelActionEvent with
 * that label and entity so listeners can react. The label is read from the "label" JSON key.
 */
using ni.events;
using ni.utils;
using ni.utils.str;
using ni.game.logic.features;
using Application;
using Callbacks;
using EditorEvents;
using Gameplay;

namespace ni.game.logic.actions
{
    /// <summary>
    /// Event payload announcing which label was added to which entity. It is fired only after the
    /// label is actually stored.
    /// </summary>
    public class AddLabelActionEvent : AbstractEvent
    {
        public GameEntity entity;
        public Str label;

        public AddLabelActionEvent(Str label, GameEntity entity)
        {
            this.label = label;

            this.entity = entity;
        }
    }

    public class AddLabelAction : ActionBase
    {
        private Str myLabel;

        public override ActionBase createInstance()
        {
            // Unlike the other actions here, this copies myLabel into the new object. For the
            // prototype held by ActionFabric, that value is still unset at this point.
            return new AddLabelAction() { myLabel = myLabel };
        }

        public override void loadFromJson(ni.serialization.JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            myLabel = actionJson.getStr("label");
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
                LabelComponent labelsComponent = entity.getComponent<LabelComponent>(LabelComponent.TypeId);
                // Entities without a LabelComponent are skipped silently, and no event fires for
                // them.
                if (labelsComponent != null)
                {
                    labelsComponent.AddLabel(myLabel);
                    Game2.Events.fireEvent<AddLabelActionEvent>(new AddLabelActionEvent(myLabel, entity));
                }
            }

            complete();
        }
    }
}
