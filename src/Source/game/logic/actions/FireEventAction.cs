/*
 * Fires one of several game events, chosen by the "event" name, with parameters read from JSON.
 * The firing is deferred to a zero-delay job on the update loop, while complete() is called right
 * away. So the chain moves on before the event is raised. An event name that matches no case fires
 * nothing.
 */
using ni.game.gameresources.events;
using ni.game.logic.features;
using ni.serialization;
using ni.utils.math;
using ni.utils.str;
using System;

namespace ni.game.logic.actions
{
    public class FireEventAction : ActionBase
    {
        string myEvent = null;

        /// <summary>
        /// Str parameter. Used as the action name, the booster name or the trigger id, depending on
        /// the event.
        /// </summary>
        Str myParameter1 = null;
        /// <summary>
        /// Text parameter. Parsed as a bool for BoosterEvent and as an int for BoosterAddEvent.
        /// </summary>
        string myParameter2 = null;

        /// <summary>
        /// The new instance copies only the event name, not the two parameters.
        /// </summary>
        public override ActionBase createInstance() => new FireEventAction()
        {
            myEvent = myEvent
        };

        public override void loadFromJson(JsonSerializer actionJson)
        {
			base.loadFromJson(actionJson);
			this.myEvent = actionJson.getString("event", "");

			myParameter1 = actionJson.getStr("parameter1");
			myParameter2 = actionJson.getString("parameter2", "");
		}

		public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            if (checkAllConditions(entity))
            {
                Application.Game2.UpdateLoop.Schedule(0, delegate
                {
                    switch (myEvent)
                    {
                        case "ActionEvent":
                            Application.Game2.Events.fireEvent(new ActionEvent(myParameter1.String));
                            break;
                        case "BoosterEvent":
                            // When parameter2 does not parse as a bool, the booster event is still
                            // fired, with true.
                            if (NIMathUtils.TryParse(myParameter2, out bool isActive))
                            {
                                Application.Game2.Events.fireEvent(new BoosterEvent(myParameter1, isActive));
                            }
                            else
                            {
                                Application.Game2.Events.fireEvent(new BoosterEvent(myParameter1, true));
                            }
                            break;
                        case "BoosterAddEvent":
                            // Unlike BoosterEvent, a non-integer parameter2 fires nothing here. It
                            // only logs a warning, and only when a debug logger is available.
                            if (NIMathUtils.TryParse(myParameter2, out int value))
                            {
                                Application.Game2.Events.fireEvent(new BoosterAddEvent(myParameter1, value));
                            }
                            else
                            {
                                Application.Game2.GetDebugLogger(null)?.Log("FireEventAction warning: can't parse parameter2 as int, BoosterAddEvent was not fired");
                            }
                            break;
                        case "TriggerCompletedEvent":
                            Application.Game2.Events.fireEvent(new TriggerCompletedEvent(myParameter1.ToString()));
                            break;
                        case "ProducedItemRemovedEvent":
                            // This case passes the processed entity itself rather than a
                            // parameter.
                            Application.Game2.Events.fireEvent(new ProducedItemRemovedEvent(entity));
                            break;
                    }
                }, "FireEventAction");
            }

            complete();
        }
    }
}
