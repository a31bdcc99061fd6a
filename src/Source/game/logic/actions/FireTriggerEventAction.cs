/*
 * Fires a TriggerCompletedEvent built from the configured event name and message when conditions
 * hold. Firing is deferred to a zero-delay update-loop job, while complete() runs immediately. So
 * later actions in the chain run before the event is raised.
 */
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.serialization;

namespace ni.game.logic.actions
{
    public class FireTriggerEventAction : ActionBase
    {
        string myEvent = null;

        string myMessage = null;

        /// <summary>
        /// The copy carries both the event name and the message.
        /// </summary>
        public override ActionBase createInstance() => new FireTriggerEventAction()
        {
            myEvent = myEvent,
            myMessage = myMessage
        };

        public override void loadFromJson(JsonSerializer actionJson)
        {
			base.loadFromJson(actionJson);
			this.myEvent = actionJson.getString("event", "");
			this.myMessage = actionJson.getString("message", "");
		}

		public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                Application.Game2.UpdateLoop.Schedule(0, delegate
                {
                    Application.Game2.Events.fireEvent(new TriggerCompletedEvent(myEvent, myMessage));
                }, "FireTriggerEventAction");
            }

            complete();
        }
    }
}
