using Application;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.logic.actions;
using ni.serialization;
using ni.game.logic;
using ni.utils;
using ni.utils.str;
using Tests.Game;
using Tests.Play;
using Xunit;

namespace Tests.Actions
{
    // What actions do to an object's look and name (level 4). The lamp's chain lights it ("changeMeshAnimator"), labels
    // it ("addLabel", "checkLabel"), gives it a description and a shown name ("changeDescription",
    // "changeObjNameLocale") and another name that binds it to the lit lamp's descriptor ("changeObjName"), whose chain
    // (an action there runs only while the label is on) puts it all back. The mill's chain stops, pauses and hides it,
    // flies a flag on it ("addPart", "changePart", "removePart"), turns and fades it ("changeDisplayParameters"), pulses
    // it ("addTweenEffect") and plays its idle twice ("playIdleAnimation").
    public class MeshActionsTests
    {
        private static string sequence(GameEntity entity)
        {
            return ActionsSession.Mesh(entity).getCurrentSequenceName(true).String;
        }

        private static string nameKey(GameEntity entity)
        {
            return entity.get<NameComponent>(NameComponent.TypeId).NameKey.String;
        }

        private static string bindingKey(GameEntity entity)
        {
            return entity.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getBindingKey().String;
        }

        [Fact]
        public void TheLampLightsUpUnderAnotherNameAndItsOtherDescriptorPutsItOut()
        {
            ActionsSession.StartLevelFour();
            GameEntity lamp = PlaySession.Entity("lamp");
            Str lit = Str.create("lit");
            PlaySession.Click("lamp");
            // The rest is checked at once when the name key changes, so those actions must already
            // have run by then.
            Assert.True(PlaySession.WaitUntil(() => nameKey(lamp) == "lamplit", 1));
            Assert.Equal("idle1", sequence(lamp));
            Assert.True(LabelComponent.HasLabel(lamp, lit));
            Assert.Equal(1, PlaySession.Var("lights"));
            Assert.Equal("%lamp_lit_desc%", EntityUtils.getObjectFromBlackboard(lamp, SystemStrings.str_descriptionText).ToString());
            Assert.Equal("%lamp_name%", lamp.get<NameComponent>(NameComponent.TypeId).Locale.String);
            // Rebinding to the lit descriptor can follow the rename by a few frames, hence a short
            // wait instead of an equality check.
            Assert.True(PlaySession.WaitUntil(() => bindingKey(lamp) == "lamp#idle1$lamplit", 0.2f));

            PlaySession.Click("lamp");
            Assert.True(PlaySession.WaitUntil(() => nameKey(lamp) == "lamp", 1));
            Assert.Equal("idle0", sequence(lamp));
            Assert.False(LabelComponent.HasLabel(lamp, lit));
            // -1 while lit; the label gone, no +100
            Assert.Equal(0, PlaySession.Var("lights"));
            Assert.True(PlaySession.WaitUntil(() => bindingKey(lamp) == "lamp", 0.2f));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheLampRelitAndPutOutFiresOneEntityClickAClick()
        {
            ActionsSession.StartLevelFour();
            GameEntity lamp = PlaySession.Entity("lamp");
            PlaySession.Click("lamp");
            Assert.True(PlaySession.WaitUntil(() => bindingKey(lamp) == "lamp#idle1$lamplit", 1));
            PlaySession.Click("lamp");
            Assert.True(PlaySession.WaitUntil(() => bindingKey(lamp) == "lamp", 1));

            // Counted only for this lamp, so clicks reaching other objects do not change the
            // result.
            int clicks = 0;
            ni.events.IListenerHolder listener = Game2.Events.registerListener<ni.game.logic.features.EntityClickEvent>(evt =>
            {
                if (evt.myEntity == lamp)
                {
                    clicks++;
                }
            });
            // The finally block unregisters the listener even when the click throws, so it cannot
            // outlive this test.
            try
            {
                PlaySession.Click("lamp");
            }
            finally
            {
                listener.unlisten();
            }
            // After one relight and put-out, one click must fire exactly one event; a second would
            // come from a handler left from the lit descriptor.
            Assert.Equal(1, clicks);
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheMillStopsHidesFliesItsFlagTurnsPulsesAndPlaysItsIdle()
        {
            ActionsSession.StartLevelFour();
            GameEntity mill = PlaySession.Entity("mill");
            MeshAnimator view = ActionsSession.Mesh(mill);
            AnimationComponent animation = mill.get<AnimationComponent>(AnimationComponent.TypeId);
            TransformComponent transform = mill.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            PlaySession.Click("mill");

            // during its half-second hidden: working, paused and stopped, the flag on top waving
            Assert.True(PlaySession.WaitUntil(() => !view.isActive(), 0.5f));
            Assert.Equal("work0", sequence(mill));
            Assert.True(animation.IsBusy);
            Assert.False(animation.IsReady());
            MeshAnimator flag = (MeshAnimator)view.getPart(Str.create("flag"));
            Assert.Equal("idle1", flag.getCurrentSequenceName(true).String);

            Assert.True(PlaySession.WaitUntil(() => view.isActive(), 1));
            // Three frames give the animation component time to leave its busy state after the
            // mill shows again.
            BootedGame.Frames(3);
            Assert.False(animation.IsBusy);
            Assert.True(animation.IsReady());

            // turned, grown and faded over half a second
            float grown = 0f;
            // The wait ends when the turn reaches 10°, and the scale need not be at its peak by
            // then, so the largest scale seen during the wait is kept.
            Assert.True(PlaySession.WaitUntil(() =>
            {
                grown = System.Math.Max(grown, transform.GetScaleX());
                return System.Math.Abs(transform.GetAngle() - 10f) < 0.01f;
            }, 1));
            // The range allows ±0.01 around the 1.2 target, because the scale is sampled once per
            // poll.
            Assert.InRange(grown, 1.19f, 1.21f);
            Assert.Equal(0.8f, view.rendererHolder.getHSBA().w, 3);
            Assert.True(PlaySession.WaitUntil(() => running(mill, "pulseScale") && running(mill, "pulseBrightness"), 0.2f));

            // its idle twice, then back to work; the flag gone, the turn counted
            Assert.True(PlaySession.WaitUntil(() => sequence(mill) == "idle1", 0.2f));
            // The idle must end and work0 must resume within a second: two idles, then back to
            // work.
            Assert.True(PlaySession.WaitUntil(() => sequence(mill) == "work0", 1));
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("turns") == 1, 0.2f));
            Assert.Null(view.getPart(Str.create("flag")));
            // the pulses end after their second
            Assert.True(PlaySession.WaitUntil(() => !running(mill, "pulseScale") && !running(mill, "pulseBrightness"), 1.5f));
            Assert.Empty(BootedGame.TakeErrors());
        }

        // the mill mirrored, then grown over a third of a second keeping its flip ("keepFlip"): it stays mirrored
        [Fact]
        public void TheMirroredMillGrowsOverTimeAndStaysMirrored()
        {
            ActionsSession.StartLevelFour();
            GameEntity mill = PlaySession.Entity("mill");
            TransformComponent transform = mill.get<TransformComponent>(TransformComponent.TransformComponentTypeId);
            ni.game.logic.features.FeatureBase turn = mill.get<FeatureCallbackRegistry>(FeatureCallbackRegistry.TypeId).descriptor.getFeature(Str.create("turn"));
            // The two actions run in order. The first mirrors the mill to scaleX -1; the second,
            // keeping the flip, takes it to 1.2 over 300, so -1 × 1.2 = -1.2.
            global::App.Trees.IndexedList<ActionBase> chain = new global::App.Trees.IndexedList<ActionBase>(2);
            chain.Add(ActionFabric.loadFromJson(JsonSerializer.createFromText("{ \"action\": \"changeDisplayParameters\", \"scaleX\": -1 }")));
            chain.Add(ActionFabric.loadFromJson(JsonSerializer.createFromText("{ \"action\": \"changeDisplayParameters\", \"scaleX\": 1.2, \"keepFlip\": true, \"duration\": 300 }")));
            bool done = false;
            // The callback runs when the whole chain has finished, so done covers the second
            // action's 300 as well.
            ActionBase.processAllActions(turn, chain, mill, () => done = true);
            Assert.True(PlaySession.WaitUntil(() => done, 1));
            Assert.Equal(-1.2f, transform.GetScaleX(), 3);
            Assert.Empty(BootedGame.TakeErrors());
        }

        // the object's tween of that name is registered and has not finished (TweenManager.B)
        private static bool running(GameEntity entity, string tween)
        {
            return Application.TweenManager.B(EntityUtils.getTweenFromTweenComponent(entity, Str.create(tween)));
        }
    }
}
