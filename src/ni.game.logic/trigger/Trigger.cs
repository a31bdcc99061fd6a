/*
 * Wraps a condition loaded from serialized data and turns its changes into game events.
 * unSerialize must run before startListen, because it builds the condition from the "op" key
 * through CalcConditionFabric. While listening, each condition callback publishes a TriggerEvent
 * and, if the whole condition then holds, adds the trigger to a static queue shared by all
 * triggers. syncCheckTriggers later re-checks each queued entry, publishes TriggerCompletedEvent
 * for those that still hold and removes them.
 */
using System.Collections.Generic;
using ni.serialization;
using ni.utils.calc;

namespace ni.game.logic
{
    public class Trigger : ISerializable
    {
        /// <summary>
        /// Тригеры которые сейчас проверяем.
        /// Иначе возникают ошибки, когда во время проверки, запускаются новые.
        /// После окончания проверки удаляем их из списка проверяемых.
        /// </summary>
        static List<Trigger> triggersToCheck = new List<Trigger>();

        LogicManager myLogicManager;

        ICalcCondition myCondition;
        string myAction;
        bool myUnlistenAfterCompleted;
        string myOp;
        object myParameter;
        /// <summary>
        /// A one-off trigger stops listening on its first completion, and syncCheckTriggers skips
        /// it once myFired is set.
        /// </summary>
        bool myOneOff;
        bool myFired;

        public Trigger(LogicManager logicManager, bool oneOff = false)
        {
            myLogicManager = logicManager;
            myOneOff = oneOff;
        }

        public void startListen()
        {
            myCondition.startListen(condition =>
            {
                // Published on every callback, whether or not the whole condition holds.
                Application.Game2.Events.fireEvent<TriggerEvent>(new TriggerEvent(myAction, condition, myCondition));

                if (myCondition.check())
                {
                    // Не добавляем в очередь то что уже в ней лежит.
                    if (triggersToCheck.IndexOf(this) == -1)
                    {
                        triggersToCheck.Add(this);
                    }
                }
            });
        }

        public static void syncCheckTriggers()
        {
            if (triggersToCheck.Count == 0)
            {
                return;
            }

            // Сразу выполняем.
            for (int i = triggersToCheck.Count - 1; i >= 0; --i)
            {
                // Walking from the end lets RemoveAt(i) drop an entry without shifting those still
                // to visit. Triggers queued by event handlers during this pass land past i and
                // wait for the next call.
                Trigger trigger = triggersToCheck[i];

                // Если триггер отмечен как одноразовый
                // и уже выполняли действия,
                // просто не обрабатываем его,
                // он автоматически должен удалиться из очерели на проверку,
                // когда будет удален компонент который его запускает.
                if (trigger.myFired && trigger.myOneOff)
                {
                    continue;
                }

                if (trigger.myCondition.check())
                {
                    // Stops listening if the trigger was set to unlisten after completion, or on
                    // the first completion of a one-off. For example, with oneOff true and myFired
                    // false, listening stops; a repeatable trigger without the flag keeps
                    // listening and can be queued again.
                    if (trigger.myUnlistenAfterCompleted || (!trigger.myFired && trigger.myOneOff))
                    {
                        trigger.myCondition.stopListen();
                    }

                    Application.Game2.Events.fireEvent<TriggerCompletedEvent>(new TriggerCompletedEvent(trigger.myAction, trigger.myParameter));

                    trigger.myFired = true;

                    triggersToCheck.RemoveAt(i);
                }
            }
        }

        public void stopListen()
        {
            myCondition.stopListen();
        }

        public void serialize(JsonSerializer serializer)
        {
            serializer.add("action", myAction);
            myCondition.serialize(serializer);

            // The flag is written only when true; unSerialize reads a missing key as false, so the
            // value survives a round trip.
            if (myUnlistenAfterCompleted)
            {
                serializer.add("unlistenAfterCompleted", myUnlistenAfterCompleted);
            }
        }

        public void unSerialize(JsonSerializer serializer)
        {
            // op is read first because it chooses the condition implementation; that condition
            // then reads its own keys from the same serializer at the end.
            myOp = serializer.getString("op", "");
            myCondition = CalcConditionFabric.create(myLogicManager, myOp);

            myAction = serializer.getString("action", "");
            myUnlistenAfterCompleted = serializer.getBool("unlistenAfterCompleted", false);
            // Loaded as a string, or null when absent; setParameter can replace it with any
            // object, which TriggerCompletedEvent then carries.
            myParameter = serializer.getString("parameter", null);
            
            myCondition.unSerialize(serializer);
        }

        public void setParameter(object parameter)
        {
            myParameter = parameter;
        }

        public object getParameter()
        {
            return myParameter;
        }

        public string getAction()
        {
            return myAction;
        }

        public string getOp()
        {
            return myOp;
        }

        public ICalcCondition getCondition()
        {
            return myCondition;
        }
    }
}
