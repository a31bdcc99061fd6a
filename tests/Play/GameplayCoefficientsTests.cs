using Application;
using ni.game.logic;
using Tests.Game;
using Tests.Level;
using Xunit;

namespace Tests.Play
{
    // The gameplay coefficients of a mode, kept in the player's profile ("<mode>GameplayCoefficients") and applied
    // when the mode is set (BaseBootManager.applyGameplayCoefficients): a role's work-time coefficient scales the work
    // time of the role's units.
    public class GameplayCoefficientsTests
    {
        [Fact]
        public void TheModesWorkTimeCoefficientOfTheWorkerScalesHisWork()
        {
            // (the newbie mode, which the level session sets)
            LevelSession.ResetProgress();
            string key = LevelSession.Mode + "GameplayCoefficients";
            try
            {
                // Reset first, so only the worker's coefficient of 2 is serialized into the
                // profile.
                GameplayCoefficientsManager.reset();
                GameplayCoefficientsManager.setCharacterWorkTimeCoefficient(PlaySession.Worker, 2f);
                Game2.Persistence.setObject(key, GameplayCoefficientsManager.serialize(null));
                // Reset again, so the check below proves the value came back from the profile when
                // the mode was set.
                GameplayCoefficientsManager.reset();
                Game2.SetGameplayMode(Game2.GetCurrentModeName(), false);
                Assert.Equal(2f, GameplayCoefficientsManager.getCharacterWorkTimeCoefficient(PlaySession.Worker));

                PlaySession.StartLevelTwo();
                // The normal job takes about 2 s (see BoosterTests); a coefficient of 2 makes it
                // about 4 s.
                Assert.InRange(BoosterTests.workSeconds(), 3.9f, 4.3f);
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                // Clears the profile entry even if an assertion fails, so later tests start with
                // the default coefficients.
                Game2.Persistence.SetValue(key, null);
                GameplayCoefficientsManager.reset();
            }
        }
    }
}
