using System.Collections.Generic;
using Behaviours;
using EditorEvents;
using Gameplay;
using ni.game.logic.workqueue;
using ni.utils.str;
using Tests.Game;
using Tests.Play;
using UnityEngine;
using Xunit;

namespace Tests.Actions
{
    // Workers and what they do at work (level 4). The tent is the workers' base: its chain at the level's start makes
    // the role's worker fabric and pool ("createBaseOfWorker", as many as the "worker" variable: one more beside the
    // level's own), its click hires one more ("addActorToBase"). At the crate the worker, before working, steps to its
    // side ("teleport"), throws a pebble onto it ("throwObject": the pebble flies, is destroyed there, the crate
    // counts the hit) and walks to its front ("forceMoveToDot", the crate touched); the whistle calls the crate's
    // queued work off ("doOnNearest", "tryCancelWork"). The chicken runs around while it is caught ("runAround"),
    // the worker after it ("sendWorker").
    public class WorkerActionsTests
    {
        private static Vector2 at(GameEntity entity)
        {
            return entity.get<TransformComponent>(TransformComponent.TransformComponentTypeId).GetPosition2D();
        }

        private static Vector2 dot(GameEntity entity, string dot)
        {
            return DotManager.GetDotPosition(entity, Str.create(dot));
        }

        // the worker out of the base, working on something
        private static GameEntity busyWorker()
        {
            foreach (GameEntity worker in ActionsSession.Role("worker"))
            {
                WorkQueueComponent work = worker.get<WorkQueueComponent>(WorkQueueComponent.WorkQueueComponentTypeId);
                if (work != null && work.AddEntityEvent != null)
                {
                    return worker;
                }
            }
            return null;
        }

        [Fact]
        public void TheTentHiresWorkersAndAtTheCrateTheWorkerStepsThrowsAPebbleAndWalksUp()
        {
            ActionsSession.StartLevelFour();
            Assert.Equal(2, UnitWorkQueue.getTotalWorkersCount(PlaySession.Worker));
            PlaySession.Click("tent");
            Assert.True(PlaySession.WaitUntil(() => UnitWorkQueue.getTotalWorkersCount(PlaySession.Worker) == 3, 0.5f));
            Assert.Equal(3, UnitWorkQueue.getWorkersAtBaseCount(PlaySession.Worker));

            GameEntity crate = PlaySession.Entity("crate");
            PlaySession.Click("crate");
            // the pebble in the air, the worker beside the crate
            Assert.True(PlaySession.WaitUntil(() => ActionsSession.Role("pebble").Count == 1, 8));
            GameEntity pebble = ActionsSession.Role("pebble")[0];
            GameEntity worker = busyWorker();
            Assert.True((at(worker) - dot(crate, "stand")).magnitude < 0.01f);
            Vector2 thrownFrom = at(pebble);
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("hits") == 1, 3));
            Assert.False(pebble.isAlive() && ActionsSession.Role("pebble").Contains(pebble));
            Assert.True((thrownFrom - dot(crate, "top")).magnitude > 0.3f);

            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("steps") == 1, 1));
            Assert.True((at(worker) - dot(crate, "interaction")).magnitude < 0.01f);
            Assert.True(LabelComponent.HasLabel(crate, Str.create("touched")));
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("crates") == 1, 4));
            // the work done: a spray of particles over the crate
            Vector2 cratePlace = at(crate);
            Assert.True(PlaySession.WaitUntil(() => System.Array.Exists(Object.FindObjectsOfType<ni.game.based.ParticlesObject>(), particles =>
                particles.ParticleSystem.isPlaying && ((Vector2)particles.transform.position - cratePlace).magnitude < 0.01f), 0.5f));

            // back at the base, two workers taken away at once: one is left
            Assert.True(PlaySession.WaitUntil(() => UnitWorkQueue.getWorkersAtBaseCount(PlaySession.Worker) == 3, 8));
            UnitWorkQueue.unRegisterWorkersAmount(PlaySession.Worker, 2);
            Assert.Equal(1, UnitWorkQueue.getWorkersAtBaseCount(PlaySession.Worker));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheWhistleCallsTheCratesWorkOff()
        {
            ActionsSession.StartLevelFour();
            GameEntity crate = PlaySession.Entity("crate");
            PlaySession.Click("crate");
            Assert.True(UnitWorkQueue.isEntityMarked(crate));
            PlaySession.Click("whistle");
            PlaySession.Seconds(0.2f);
            Assert.False(UnitWorkQueue.isEntityMarked(crate));
            PlaySession.Seconds(6);
            Assert.Equal(0, PlaySession.Var("crates"));
            Assert.Equal(2, UnitWorkQueue.getWorkersAtBaseCount(PlaySession.Worker));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheChickenRunsAroundWhileTheWorkerChasesAndCatchesIt()
        {
            ActionsSession.StartLevelFour();
            GameEntity chicken = PlaySession.Entity("chicken");
            Vector2 yard = at(chicken);
            PlaySession.Click("chicken");
            Assert.True(PlaySession.WaitUntil(() => (at(chicken) - yard).magnitude > 0.1f, 8));
            List<Vector2> seen = new List<Vector2>();
            Assert.True(PlaySession.WaitUntil(() =>
            {
                seen.Add(at(chicken));
                return PlaySession.Var("feathers") == 1;
            }, 6));
            Assert.Equal(1, PlaySession.Var("chases"));
            // it ran within its radius around the yard, and stops once caught
            foreach (Vector2 place in seen)
            {
                Assert.True((place - yard).magnitude < 0.45f);
            }
            PlaySession.Seconds(0.5f);
            Vector2 caught = at(chicken);
            PlaySession.Seconds(1.5f);
            Assert.Equal(caught, at(chicken));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
