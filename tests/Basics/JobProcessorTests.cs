using System;
using System.Collections.Generic;
using Application;
using Callbacks;
using Game;
using UnityEngine;
using Xunit;

namespace Tests.Basics
{
    public class JobProcessorTests : IDisposable
    {
        /// <summary>
        /// Job delays are in milliseconds. At 20 ms a frame, a 100 ms delay spans five frames.
        /// </summary>
        private const float FrameSeconds = 0.02f;

        private readonly List<Job> jobs = new List<Job>();

        // One player frame as the game runs it: the player advances Time, then BaseBootManager.Update calls Game2.Tick
        // (without the booted game of tests/Game/BootedGame.cs alive, the test calls it).
        private static void frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                PlayerHost.Frame(FrameSeconds);
                // BaseBootManager.Update already ticks when a boot manager exists, so ticking here
                // as well would run the loops twice a frame.
                if (Game2.GetBootManager() == null)
                {
                    Game2.Tick();
                }
            }
        }

        /// <summary>
        /// Game2's loops are shared by every test. Each job kept here is cancelled in Dispose, so
        /// it cannot fire during a later test.
        /// </summary>
        private Job keep(Job job)
        {
            jobs.Add(job);
            return job;
        }

        public JobProcessorTests()
        {
            // the player's first scene holds the main camera, which Game2.Tick (through the window manager) uses
            if (Camera.main == null)
            {
                GameObject cameraObject = new GameObject("Main Camera");
                cameraObject.tag = "MainCamera";
                cameraObject.AddComponent<Camera>();
            }

            // brings GameTime up to the player's clock, as it always is in the running game
            frames(1);
        }

        public void Dispose()
        {
            // The pause is cleared first, so a test that fails while paused does not leave the
            // late loop stopped for the next test.
            GameTime.SetPausedByPauseWindow(false);
            foreach (Job job in jobs)
            {
                // keep does not record which loop a job went to, so it is cancelled on both.
                Game2.UpdateLoop.Cancel(job);
                Game2.LateUpdateLoop.Cancel(job);
            }
        }

        [Fact]
        public void ScheduledJobRunsAfterItsDelayOnceAndNotBefore()
        {
            int runs = 0;
            keep(Game2.UpdateLoop.Schedule(100, delegate { runs++; }, "TestDelayedJob"));

            // The checks at 4 and 6 frames (80 and 120 ms) bracket the 100 ms delay.
            frames(4);
            Assert.Equal(0, runs);
            frames(2);
            Assert.Equal(1, runs);
            frames(10);
            Assert.Equal(1, runs);

            // a job scheduled by a running job waits for the next frame, even with no delay (ActionBase: run(0, ...))
            int inner = 0;
            keep(Game2.UpdateLoop.Schedule(0, delegate { keep(Game2.UpdateLoop.Schedule(0, delegate { inner++; }, "TestInnerJob")); }, "TestOuterJob"));
            frames(1);
            Assert.Equal(0, inner);
            frames(1);
            Assert.Equal(1, inner);
        }

        [Fact]
        public void RepeatingJobRunsAgainEveryIntervalUntilCancelled()
        {
            int runs = 0;
            Job job = keep(Game2.UpdateLoop.addJob(50, delegate { runs++; }, "TestRepeatingJob", true));

            // every 50 ms, checked on 20 ms frames: runs in the 3rd, 6th, 9th and 12th frames
            frames(12);
            Assert.Equal(4, runs);

            // as CreatePlayerWindow stops its repeating check from outside the job
            Game2.UpdateLoop.removeJob(job);
            frames(10);
            Assert.Equal(4, runs);

            // the last argument of a repeating job is how many times it runs (TaltedexUIHelper's circles: circlesCount - 1)
            int counted = 0;
            // The count caps it at 2 runs, although 15 frames (300 ms) would fit 6 intervals.
            keep(Game2.UpdateLoop.addJob(50, delegate { counted++; }, "TestCountedJob", true, 2));
            frames(15);
            Assert.Equal(2, counted);
        }

        [Fact]
        public void CancelledJobDoesNotRunAndAddPutsItBack()
        {
            int runs = 0;
            Job job = keep(Game2.UpdateLoop.Schedule(60, delegate { runs++; }, "TestCancelledJob"));
            frames(1);
            Game2.UpdateLoop.Cancel(job);
            // Cancelling null is ignored without throwing.
            Game2.UpdateLoop.Cancel(null);
            frames(10);
            Assert.Equal(0, runs);

            // TaltedexLevel puts its removed start dialog job back when the pause window closes: due after its delay from then
            Game2.UpdateLoop.Add(job);
            // The 60 ms count starts again at Add: the job has not run at 40 ms and has run by 80
            // ms.
            frames(2);
            Assert.Equal(0, runs);
            frames(2);
            Assert.Equal(1, runs);

            // a job cancelled by another job that became due in the same frame does not run
            int second = 0;
            Job victim = null;
            keep(Game2.UpdateLoop.Schedule(20, delegate { Game2.UpdateLoop.Cancel(victim); }, "TestCancellingJob"));
            // The victim is scheduled after the cancelling job, so when both fall due in the same
            // frame the cancel runs first.
            victim = keep(Game2.UpdateLoop.Schedule(20, delegate { second++; }, "TestVictimJob"));
            frames(3);
            Assert.Equal(0, second);
        }

        [Fact]
        public void LateUpdateLoopWaitsWhileTheGameIsPaused()
        {
            int real = 0;
            int scaled = 0;
            keep(Game2.UpdateLoop.Schedule(100, delegate { real++; }, "TestRealTimeJob"));
            keep(Game2.LateUpdateLoop.Schedule(100, delegate { scaled++; }, "TestScaledTimeJob"));

            frames(2);
            GameTime.SetPausedByPauseWindow(true);
            frames(10);
            // The real-time job still comes due while paused. The scaled one has only 40 ms
            // counted so far.
            Assert.Equal(1, real);
            Assert.Equal(0, scaled);

            GameTime.SetPausedByPauseWindow(false);
            frames(2);
            // 40 ms before the pause plus 40 ms after it is still short of 100 ms. At 120 ms the
            // job is past due.
            Assert.Equal(0, scaled);
            frames(2);
            Assert.Equal(1, scaled);
        }

        [Fact]
        public void PerFrameListenerGetsTheFrameTimeUntilRemoved()
        {
            // as CheckDistanceFeature binds its distance check to the late loop
            var elapsed = new List<float>();
            EditorHookHandler listener = delegate(float seconds) { elapsed.Add(seconds); };
            Game2.LateUpdateLoop.addOnUpdate(listener);
            try
            {
                // Binding the same listener twice is refused.
                Assert.Throws<ValidationException>(() => Game2.LateUpdateLoop.addOnUpdate(listener));
                frames(2);
                GameTime.SetPausedByPauseWindow(true);
                frames(1);
                GameTime.SetPausedByPauseWindow(false);
            }
            finally
            {
                // The listener is removed in finally, so a failed assert cannot leave it bound to
                // the shared late loop.
                Game2.LateUpdateLoop.removeOnUpdate(listener);
            }
            frames(2);

            // Two running frames pass 0.02 s each. The paused frame still calls the listener with
            // 0, and after removal it gets no more calls.
            Assert.Equal(3, elapsed.Count);
            Assert.Equal(FrameSeconds, elapsed[0], 3);
            Assert.Equal(FrameSeconds, elapsed[1], 3);
            Assert.Equal(0f, elapsed[2]);
        }

        [Fact]
        public void BadJobsAreRefusedAndAFailingJobDoesNotStopTheOthers()
        {
            // An empty job name is refused.
            Assert.Throws<ArgumentNullException>(() => Game2.UpdateLoop.Schedule(10, delegate { }, ""));
            // A repeating job with a zero interval is refused, since it would be due again at
            // once.
            Assert.Throws<ValidationException>(() => Game2.UpdateLoop.Schedule(0, delegate { }, "TestZeroRepeat", true));

            int before = Game2.Errors.getAllExceptions().Count;
            int runs = 0;
            // The failing job comes first. Its exception is recorded in Game2.Errors and the next
            // job due still runs.
            keep(Game2.UpdateLoop.Schedule(20, delegate { throw new InvalidOperationException("job failure"); }, "TestFailingJob"));
            keep(Game2.UpdateLoop.Schedule(20, delegate { runs++; }, "TestJobAfterFailure"));
            frames(2);

            Assert.Equal(1, runs);
            Assert.Equal(before + 1, Game2.Errors.getAllExceptions().Count);
            Assert.Equal("job failure", Game2.Errors.getAllExceptions()[before].Message);
        }
    }
}
