using Behaviours;
using ni.animation.mesh;
using ni.game.based;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Play
{
    // What lives by itself in the level: the worker hut's highlight when the level starts (it fades after a few
    // seconds); the villager's idle animation (IdleAnimationFeature: now and then its other sequence, for a while);
    // the baker, the bakery's owner, who comes out with the bread and patrols between his two dots over the spots
    // (PatrolFeature); the eagles and gulls crossing the sky at random intervals (BirdsHolder).
    public class AmbientTests
    {
        /// <summary>
        /// Throws if no entity has that name, because View dereferences the entity; the cast
        /// requires the entity's view to be a MeshAnimator.
        /// </summary>
        private static string sequence(string name)
        {
            return ((MeshAnimator)PlaySession.View(PlaySession.Entity(name))).getCurrentSequenceName(true).String;
        }

        [Fact]
        public void TheHutShinesAtTheStartTheVillagerIdlesAndTheBakerPatrols()
        {
            PlaySession.StartLevelTwo();
            // half a second of play after the start
            Assert.True(PlaySession.WaitUntil(() => BootedGame.FindByName("MA: effectsphere1rotate") != null, 0.5f));
            GameObject highlight = BootedGame.FindByName("MA: effectsphere1rotate");
            // Compared to two decimal places, which places the highlight over the hut rather than
            // just somewhere in the level.
            Assert.Equal(PlaySession.Centre("workerhut").x, highlight.transform.position.x, 2);

            Assert.Equal("idle0", sequence("villager"));
            // The villager starts on idle0, switches to idle1 within 2.5 s, and then returns to
            // idle0 within a further 1.5 s.
            Assert.True(PlaySession.WaitUntil(() => sequence("villager") == "idle1", 2.5f));
            Assert.True(PlaySession.WaitUntil(() => sequence("villager") == "idle0", 1.5f));
            // the highlight: in 1 s, 2 s, out 1 s
            Assert.True(PlaySession.WaitUntil(() => BootedGame.FindByName("MA: effectsphere1rotate") == null, 4.5f));

            Assert.True(PlaySession.WaitUntil(() => PlaySession.Entity("baker") != null, 3));
            // out at the bakery's spawn.character dot, then to his patrol.b dot and back to patrol.a, over the spots
            Assert.Equal(5.8f, bakerX(), 1);
            // Reaching x below 2.4 and then back above 5.1 shows a full trip out to one dot and
            // back to the other.
            Assert.True(PlaySession.WaitUntil(() => bakerX() < 2.4f, 6));
            Assert.Equal("run0", sequence("baker"));
            Assert.True(PlaySession.WaitUntil(() => bakerX() > 5.1f, 6));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void BirdsCrossTheSky()
        {
            PlaySession.StartLevelTwo();
            // Birds come at random intervals, so this waits up to 62 s (3720 frames) for the first
            // one.
            Assert.True(PlaySession.WaitUntil(() => bird() != null, 62));
            GameObject bird1 = bird();
            Vector3 from = bird1.transform.position;
            PlaySession.Seconds(1);
            // The bird must move more than one unit in the 60 frames of one second.
            Assert.True(Vector3.Distance(from, bird1.transform.position) > 1f);
            Assert.Empty(BootedGame.TakeErrors());
        }

        private static float bakerX()
        {
            return PlaySession.Entity("baker").get<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition().x;
        }

        private static GameObject bird()
        {
            // When both a gull and an eagle are present, the gull is returned.
            GameObject gull = BootedGame.FindByName("MA: gull");
            return gull != null ? gull : BootedGame.FindByName("MA: eagle");
        }
    }
}
