/*
 * Logs a configured message through Unity's Debug.Log when its conditions pass, then calls
 * complete.
 */
using Callbacks;
using EditorEvents;
using ni.game.logic.features;
using ni.serialization;
using ni.utils;
using UnityEngine;

namespace ni.game.logic.actions
{
    /// <summary>
    /// "trace": writes its "message" to the log.
    /// </summary>
    public class TraceAction : ActionBase
    {
        private string myMessage;

        public TraceAction(string message)
        {
            myMessage = message;
        }

        public override ActionBase createInstance()
        {
            return new TraceAction(myMessage);
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);
            // The constructor's message is the default, so JSON without "message" keeps it; clones
            // from createInstance start from the current message.
            myMessage = actionJson.getString("message", myMessage);
        }

        public override void process(FeatureBase feature, GameEntity entity, Callback complete)
        {
            base.process(feature, entity, complete);
            // No entity validity check is made here; the conditions alone decide whether the
            // message is logged.
            if (checkAllConditions(entity))
            {
                Debug.Log(myMessage);
            }
            complete();
        }
    }
}
