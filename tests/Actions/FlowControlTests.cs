using System.Collections.Generic;
using Application;
using EditorEvents;
using Gameplay;
using ni.events;
using ni.game.gameresources.events;
using ni.game.logic.actions;
using ni.game.logic.features;
using ni.serialization;
using Tests.Game;
using Tests.Play;
using Xunit;

namespace Tests.Actions
{
    // The actions that order a chain (level 4): the bell's chain logs ("trace"), waits ("delay"), takes one of two ("random") and
    // rings as many times as its level string says ("repeater", Config/LevelsStrings "bellRings" = "bell+3"); the gong's
    // chain marks the striker by its name ("SetSelectorByObjName") and waits for the events the striker's chain fires
    // ("waitEvent" / "fireTriggerEvent", "fireEvent"); the striker's chain clears the mark.
    public class FlowControlTests
    {
        [Fact]
        public void TheBellWaitsThenRingsAsManyTimesAsItsLevelStringSays()
        {
            ActionsSession.StartLevelFour();
            // its first action writes to the log ("trace")
            System.IO.TextWriter console = System.Console.Out;
            System.IO.StringWriter log = new System.IO.StringWriter();
            System.Console.SetOut(log);
            try
            {
                PlaySession.Click("bell");
                PlaySession.Seconds(0.5f);
            }
            finally
            {
                System.Console.SetOut(console);
            }
            Assert.Contains("the bell rings", log.ToString());
            // The chain is still in its delay at half a second.
            Assert.Equal(0, PlaySession.Var("luck"));

            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("luck") != 0, 1));
            // "random" took one of its two branches: 1 or 2.
            Assert.InRange(PlaySession.Var("luck"), 1, 2);
            Assert.Equal(0, PlaySession.Var("rings"));
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("rings") == 3, 2));
            // One more second with no further ring: the repeater stops at 3.
            PlaySession.Seconds(1);
            Assert.Equal(3, PlaySession.Var("rings"));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheGongWaitsForTheStrikersEventsOneAfterTheOther()
        {
            ActionsSession.StartLevelFour();
            List<string> actions = new List<string>();
            // Records every action event's name. It is unlistened in finally so it does not
            // outlive this test.
            IListenerHolder listener = Game2.Events.registerListener<ActionEvent>(evt => actions.Add(evt.ACTION));
            try
            {
                PlaySession.Click("gong");
                PlaySession.Seconds(1);
                // No gong until the striker's chain fires the events waited for.
                Assert.Equal(0, PlaySession.Var("gongs"));
                // the striker is shown to the player (a blue selector under it, set by its name)
                Assert.Equal(PlaySession.Centre("striker").x, BootedGame.FindByName("MA: blueselector").transform.position.x, 1);

                PlaySession.Click("striker");
                // The striker's chain clears the mark as soon as it is clicked.
                Assert.Null(BootedGame.FindByName("MA: blueselector"));
                // The events are waited for one after the other: the first gong within 0.2
                // seconds, the second within the next second.
                Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("gongs") == 1, 0.2f));
                Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("gongs") == 2, 1));
                Assert.True(PlaySession.WaitUntil(() => actions.Contains("strikerUsed"), 0.5f));

                // the gong's chain has ended: striking again rings nothing
                PlaySession.Click("striker");
                PlaySession.Seconds(1);
                Assert.Equal(2, PlaySession.Var("gongs"));
            }
            finally
            {
                listener.unlisten();
            }
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheGongClickedTwiceWaitsOnceForTheStrikersEvents()
        {
            ActionsSession.StartLevelFour();
            PlaySession.Click("gong");
            PlaySession.Seconds(0.5f);
            PlaySession.Click("gong");
            PlaySession.Seconds(0.5f);

            PlaySession.Click("striker");
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("gongs") == 2, 1.5f));
            PlaySession.Seconds(1);
            Assert.Equal(2, PlaySession.Var("gongs"));
            Assert.Empty(BootedGame.TakeErrors());
        }

        // A chain as a descriptor writes it: the actions whose condition does not hold (the mill has no "lit" label)
        // are passed over, and the rest of the chain runs.
        [Fact]
        public void ActionsWhoseConditionDoesNotHoldLetTheChainGoOn()
        {
            ActionsSession.StartLevelFour();
            GameEntity mill = PlaySession.Entity("mill");
            FeatureBase turn = mill.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getFeature(ni.utils.str.Str.create("turn"));
            // Closes each JSON object with a "lit" label condition, which the mill lacks, so the
            // three actions using it are passed over.
            string unlit = ", \"conditions\": [ { \"type\": \"hasLabel\", \"label\": \"lit\" } ] }";
            global::App.Trees.IndexedList<ActionBase> chain = new global::App.Trees.IndexedList<ActionBase>(4);
            chain.Add(ActionFabric.loadFromJson(JsonSerializer.createFromText("{ \"action\": \"createParticleEffect\", \"name\": \"firework\"" + unlit)));
            chain.Add(ActionFabric.loadFromJson(JsonSerializer.createFromText("{ \"action\": \"playIdleAnimation\", \"sequence\": \"idle1\"" + unlit)));
            chain.Add(ActionFabric.loadFromJson(JsonSerializer.createFromText("{ \"action\": \"popCreateObject\", \"meshName\": \"bucket\", \"dot\": \"spawn\"" + unlit)));
            // The only action with no condition. "turns" reaching 1 shows the chain went on past
            // the skipped ones.
            chain.Add(ActionFabric.loadFromJson(JsonSerializer.createFromText("{ \"action\": \"changeVariables\", \"variables\": \"turns+1\" }")));
            bool done = false;
            // The callback sets done once the whole chain has run.
            ActionBase.processAllActions(turn, chain, mill, () => done = true);
            Assert.True(PlaySession.WaitUntil(() => done, 0.5f));
            Assert.Equal(1, PlaySession.Var("turns"));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
