using ni.game.based;
using ni.game.based.ui;
using ni.game.logic.workqueue;
using Tests.Game;
using Xunit;

namespace Tests.Play
{
    // Boosters: a level start value "booster.<name>" (ms) readies its button under the tasks when that time has run
    // (TaltedexBoosterManager's progress bar); a click starts it (BoosterEvent) — booster.worker.jobspeed halves the
    // workers' work time through their job speed — with its seconds counting down, and it ends by itself.
    public class BoosterTests
    {
        /// <summary>
        /// Times only the working part of a job: from the checkmark going (the worker has arrived)
        /// to the wood rising. The walk is not counted.
        /// </summary>
        internal static float workSeconds()
        {
            // from the worker's arrival (the checkmark goes) to the wood
            PlaySession.Click("logs");
            PlaySession.WaitUntil(() => !UnitWorkQueue.isEntityMarked(PlaySession.Entity("logs")), 10);
            float start = UnityEngine.Time.time;
            int wood = PlaySession.Var("wood");
            PlaySession.WaitUntil(() => PlaySession.Var("wood") > wood, 10);
            float end = UnityEngine.Time.time;
            // Waits for the worker to park again, so the next call starts him from the hut. The
            // result of this wait is not asserted.
            PlaySession.WaitUntil(() => UnitWorkQueue.getWorkersAtBaseCount(PlaySession.Worker) == 1, 10);
            return end - start;
        }

        [Fact]
        public void TheBoosterIsReadyAfterItsTimeAndMakesTheWorkerWorkTwiceAsFast()
        {
            PlaySession.StartLevelTwo();
            // Before the booster's time has run, only the dark button exists.
            Assert.Null(BootedGame.FindByName("BonusButton1"));
            Assert.NotNull(BootedGame.FindByName("BonusButtonDark1"));
            float normal = workSeconds();
            // The normal work takes about 2 s; the range allows for frame steps.
            Assert.InRange(normal, 1.9f, 2.3f);

            // By now the booster's time has run during that first job, so its button is ready.
            Assert.NotNull(BootedGame.FindByName("BonusButton1"));
            BootedGame.Click("BonusButton1");
            BootedGame.Frames(5);
            Assert.Equal(0.5f, EELevelObject.myWorkerJobSpeedCoeff);
            Assert.True(BootedGame.FindByName("BonusActive1") != null);
            Assert.Equal("15", BootedGame.FindByName("TimerText1").GetComponent<TMPro.TMP_Text>().text);
            // With a job speed coefficient of 0.5, the same work takes about 1 s.
            Assert.InRange(workSeconds(), 0.9f, 1.2f);

            // The booster starts at 15 s and ends on its own; the coefficient then goes back to 1.
            Assert.True(PlaySession.WaitUntil(() => EELevelObject.myWorkerJobSpeedCoeff == 1f, 15));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
