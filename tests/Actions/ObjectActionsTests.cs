using Behaviours;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.game.logic;
using ni.utils;
using ni.utils.str;
using Tests.Game;
using Tests.Play;
using UnityEngine;
using Xunit;

namespace Tests.Actions
{
    // Objects that actions make and take (level 4): the well's chain draws a bucket ("createObject": flown out of the
    // well with a trail of particles, labelled, kept in the well's blackboard), then works on it through that blackboard
    // entry ("checkLabel" by the var: grown, checkmarked, its click feature unbound for a second, "unbindFeature" /
    // "bindFeature"). The bucket's click empties it into the mesh pool ("removeCheckmark", "pushDestroy") and tells the
    // well ("doOnNearest", "writeBlackboard"), whose timer then takes the same bucket back out of the pool
    // ("checkBlackboard" clearing its entry, "popCreateObject").
    public class ObjectActionsTests
    {
        [Fact]
        public void TheWellDrawsABucketThatEmptiesIntoThePoolAndComesBackFromIt()
        {
            ActionsSession.StartLevelFour();
            GameEntity well = PlaySession.Entity("well");
            PlaySession.Click("well");

            // the bucket flies out of the well, its trail playing; there, it is the well's, labelled
            Assert.True(PlaySession.WaitUntil(() => BootedGame.FindByName("MA: bucket") != null, 0.2f));
            ParticlesObject trail = BootedGame.FindByName("MA: bucket").GetComponentsInChildren<ParticlesObject>()[0];
            Assert.True(trail.ParticleSystem.isPlaying);
            GameEntity bucket = null;
            // `as` gives null until the well's entry holds the entity, so the wait also covers the
            // createObject step.
            Assert.True(PlaySession.WaitUntil(() => (bucket = EntityUtils.getObjectFromBlackboard(well, Str.create("bucket")) as GameEntity) != null, 1));
            Vector3 spawn = DotManager.GetDotPosition(well, Str.create("spawn"));
            Assert.True(((Vector2)bucket.get<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition() - (Vector2)spawn).magnitude < 0.05f);
            Assert.True(LabelComponent.HasLabel(bucket, Str.create("full")));
            // The labelled bucket must also be the only holder of the "bucket" role.
            Assert.Same(bucket, ActionsSession.Role("bucket")[0]);

            // grown and checkmarked; its click does nothing for a second, then empties it
            Assert.True(PlaySession.WaitUntil(() => EntityUtils.getObjectFromBlackboard(bucket, SystemStrings.str_checkmark) != null, 1));
            Assert.Equal(1.5f, bucket.get<TransformComponent>(TransformComponent.TransformComponentTypeId).GetScaleX(), 3);
            // The click comes while the feature is unbound. At 0.3 s it has done nothing; at 1.3 s
            // the feature is bound again.
            PlaySession.Click("bucket");
            PlaySession.Seconds(0.3f);
            Assert.Equal(0, PlaySession.Var("water"));
            PlaySession.Seconds(1);
            // The view is captured before it goes back to the pool, so the Assert.Same below can
            // prove that the same MeshAnimator is reused.
            MeshAnimator view = ActionsSession.Mesh(bucket);
            PlaySession.Click("bucket");
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("water") == 1, 1));
            Assert.True(PlaySession.WaitUntil(() => !view.isActiveDeeply(), 0.5f));
            Assert.Null(EntityUtils.getObjectFromBlackboard(bucket, SystemStrings.str_checkmark));
            Assert.Empty(ActionsSession.Role("bucket"));
            Assert.NotNull(EntityUtils.getObjectFromBlackboard(well, Str.create("emptied")));
            // the pointer, still where the bucket was, hovers nothing: the selector and the info popup go
            BootedGame.Frames(2);
            Assert.Null(BootedGame.FindByName("MA: selectorsmall"));
            Assert.False(taltedex.TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup.isActive());

            // the well's timer takes the same bucket out of the pool, bound again
            Assert.True(PlaySession.WaitUntil(() => ActionsSession.Role("bucket").Count == 1, 3.5f));
            Assert.Same(view, ActionsSession.Mesh(ActionsSession.Role("bucket")[0]));
            Assert.True(view.isActiveDeeply());
            Assert.Null(EntityUtils.getObjectFromBlackboard(well, Str.create("emptied")));
            Assert.Empty(BootedGame.TakeErrors());
        }

        // The fence stays bound while it is built ("blockUnbind"); built, its work's "unbind" takes its features (and
        // its role) away, and the level is won (Config/Triggers: "fences").
        [Fact]
        public void TheFenceOnceBuiltIsUnboundForGoodAndWinsTheLevel()
        {
            ActionsSession.StartLevelFour();
            // Two planks is exactly what the fence needs: the click takes both at once, so none
            // are left right after it.
            PlaySession.SetVar("planks", 2);
            PlaySession.Click("fence");
            Assert.Equal(0, PlaySession.Var("planks"));
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("fences") == 1, 10));
            // (the win popup opens in a second)
            PlaySession.Seconds(1f);
            Assert.Empty(ActionsSession.Role("fence"));
            Assert.True(LevelObject.getLevelObject().isCompleted());
            Assert.NotNull(BootedGame.Find<taltedex.ui.LevelWinPopup>());
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
