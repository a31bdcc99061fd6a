/*
 * Each test reads a trigger from JSON over the shared Game2.MainLogic, starts it listening, sets
 * its variables and calls Trigger.syncCheckTriggers, collecting TriggerCompletedEvents as
 * "action:parameter" strings. Variables carry a tests.logic prefix in the shared logic. Every
 * event listener goes into a list that a finally block unlistens, so a failing assertion leaves no
 * listener on Game2.Events.
 */
using System.Collections.Generic;
using Application;
using Game;
using ni.events;
using ni.game.logic;
using ni.serialization;
using ni.utils.calc;
using ni.utils.str;
using Xunit;

namespace Tests.Logic
{
    // Level triggers as DataModel.readTriggers makes them (Trigger over Game2.MainLogic from the level's JSON) and as
    // the level runs them: LevelObject starts them listening, BaseBootManager.Update calls Trigger.syncCheckTriggers.
    public class TriggerTests
    {
        private static Trigger readTrigger(string json)
        {
            var trigger = new Trigger(Game2.MainLogic, false);
            trigger.unSerialize(JsonSerializer.createFromText(json));
            return trigger;
        }

        private static List<string> listenCompleted(List<IListenerHolder> holders)
        {
            var completed = new List<string>();
            // A trigger without a parameter gives an empty one, as "build:" shows.
            holders.Add(Game2.Events.registerListener<TriggerCompletedEvent>(evt => completed.Add(evt.TRIGGER_ACTION + ":" + evt.myParameter)));
            return completed;
        }

        [Fact]
        public void ConditionFiresTriggerWhenVariableReachesValue()
        {
            CalcVarBase gold = Game2.MainLogic.addVariableInt(Str.create("tests.logic.gold"), Str.Empty, 0);
            var holders = new List<IListenerHolder>();
            List<string> completed = listenCompleted(holders);
            int changes = 0;
            // TriggerEvent comes once per change heard while listening, whether or not the
            // condition holds.
            holders.Add(Game2.Events.registerListener<TriggerEvent>(evt => changes++));
            try
            {
                Trigger trigger = readTrigger("{\"action\":\"richEnough\",\"op\":\">=\",\"var\":\"tests.logic.gold\",\"value\":100,\"parameter\":\"p1\"}");
                trigger.startListen();

                gold.setValue(50);
                Trigger.syncCheckTriggers();
                Assert.Equal(1, changes);
                Assert.Empty(completed);

                gold.setValue(150);
                Trigger.syncCheckTriggers();
                // The second check adds nothing: 150 >= 100 completes only once.
                Trigger.syncCheckTriggers();
                Assert.Equal(new List<string> { "richEnough:p1" }, completed);

                // not one-off: it fires again on the next change that keeps the condition true
                gold.setValue(200);
                Trigger.syncCheckTriggers();
                Assert.Equal(2, completed.Count);

                trigger.stopListen();
                gold.setValue(300);
                Trigger.syncCheckTriggers();
                Assert.Equal(2, completed.Count);
                // Three changes (50, 150 and 200); the set to 300 came after stopListen.
                Assert.Equal(3, changes);
            }
            finally
            {
                holders.ForEach(holder => holder.unlisten());
            }
        }

        [Fact]
        public void AndConditionNeedsAllSubConditionsAndCanUnlistenAfterCompleted()
        {
            CalcVarBase wood = Game2.MainLogic.addVariableInt(Str.create("tests.logic.wood"), Str.Empty, 0);
            CalcVarBase stone = Game2.MainLogic.addVariableFloat(Str.create("tests.logic.stone"), Str.Empty, 10f);
            var holders = new List<IListenerHolder>();
            List<string> completed = listenCompleted(holders);
            try
            {
                Trigger trigger = readTrigger("{\"action\":\"build\",\"op\":\"and\",\"unlistenAfterCompleted\":true,\"conditions\":["
                    + "{\"op\":\">\",\"var\":\"tests.logic.wood\",\"value\":2},"
                    + "{\"op\":\"<=\",\"var\":\"tests.logic.stone\",\"value\":5.5}]}");
                trigger.startListen();

                // wood 3 > 2 holds, but stone 10 is not <= 5.5, so the and fails.
                wood.setValue(3);
                Trigger.syncCheckTriggers();
                Assert.Empty(completed);

                // 5.5 meets <= at the bound, so both conditions hold.
                stone.setValue(5.5f);
                Trigger.syncCheckTriggers();
                Assert.Equal(new List<string> { "build:" }, completed);

                // With unlistenAfterCompleted the trigger no longer hears wood, though the
                // condition still holds.
                wood.setValue(4);
                Trigger.syncCheckTriggers();
                Assert.Single(completed);
            }
            finally
            {
                holders.ForEach(holder => holder.unlisten());
            }
        }

        [Fact]
        public void TriggerWithUnknownVariableOrOpIsReportedAndHarmless()
        {
            // DataModel.readTriggers reports VariableNotFoundException and keeps the trigger; the level then starts
            // and stops every trigger of its list.
            var trigger = new Trigger(Game2.MainLogic, false);
            var missing = Assert.Throws<LogicManager.VariableNotFoundException>(() =>
                trigger.unSerialize(JsonSerializer.createFromText("{\"action\":\"a\",\"op\":\"==\",\"var\":\"tests.logic.noSuchVar\",\"value\":1}")));
            // The exception names the missing variable, and reading the trigger did not create it.
            Assert.Equal("tests.logic.noSuchVar", missing.myVarName.String);
            Assert.Null(Game2.MainLogic.tryGetVariable(Str.create("tests.logic.noSuchVar")));
            // The trigger kept after the failed read can still be started and stopped, and its
            // condition reads false.
            trigger.startListen();
            Assert.False(trigger.getCondition().check());
            trigger.stopListen();

            // An unknown op is refused with a ValidationException rather than a missing-variable
            // one.
            Assert.Throws<ValidationException>(() =>
                new Trigger(Game2.MainLogic).unSerialize(JsonSerializer.createFromText("{\"action\":\"b\",\"op\":\"~\",\"var\":\"x\"}")));
        }
    }
}
