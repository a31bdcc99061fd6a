/*
 * Holds the action chain for a fixed or ranged time before calling complete. loadFromJson reads
 * the delay as a number, or as a "$"-prefixed variable name resolved through the main logic.
 * process then schedules complete on the late-update loop.
 */
using ni.game.based;
using ni.game.logic.features;
using ni.game.logic.workqueue;
using ni.serialization;
using ni.utils;
using ni.utils.math;
using ni.utils.str;
using System;
using UnityEngine;

namespace ni.game.logic.actions
{
    public class DelayAction : ActionBase
    {
        /// <summary>
        /// Base delay. When myDeltaTime is non-zero, the job is scheduled with the bounds myTime -
        /// myDeltaTime and myTime + myDeltaTime. For example, time 1000 and deltaTime 200 give
        /// bounds 800 and 1200.
        /// </summary>
        int myTime;
        int myDeltaTime;

        public override ActionBase createInstance() => new DelayAction();

        public DelayAction(int time = 0)
        {
            myTime = time;
        }

        public override void loadFromJson(JsonSerializer actionJson)
        {
            base.loadFromJson(actionJson);

            string timeString = actionJson.getString("time", "");
            // A value such as "$speed" is resolved once, here at load time, using the name without
            // the "$". The result is stored in myTime.
            if (timeString.StartsWith("$"))
            {
                myTime = Application.Game2.MainLogic.getVariableValueAsInt(Str.create(timeString.Substring(1)));
            }
            else
            {
                myTime = actionJson.getInt("time", 0);
            }
            myDeltaTime = actionJson.getInt("deltaTime", 0);
        }

        public override void process(FeatureBase feature, EditorEvents.GameEntity entity, Callbacks.Callback complete)
        {
            base.process(feature, entity, complete);

            if (checkAllConditions(entity))
            {
                if (myDeltaTime != 0)
                {
                    Application.Game2.LateUpdateLoop.Schedule(myTime - myDeltaTime, myTime + myDeltaTime, delegate
                    {
                        complete();
                    }, "delayAction");
                }
                else
                {
                    Application.Game2.LateUpdateLoop.Schedule(myTime, delegate
                    {
                        complete();
                    }, "delayAction");
                }
            }
            else
            {
                // Failed conditions skip the wait entirely and continue the chain at once.
                complete();
            }
            
        }
    }
}
