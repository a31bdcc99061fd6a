using Application;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using ni.game.tutorial;
using ni.ui;
using taltedex;
using taltedex.ui;
using Tests.Game;
using Tests.Level;
using Tests.Play;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
    // The comics and dialogs around a level: the map's level 3 → playLevel → loadAndRunBriefing: the level has a
    // foreword comics under "briefing3" (Config/Comics), so the briefing window (UIWindowBriefing) loads first and runs
    // processForeword: the comics (ComicsWindow, Data/Windows/ComicsScreen: Next/Back/Skip), then the foreword dialog
    // (TaltedexDialogWindow, Data/Windows/DialogScreen: a click goes on, Skip ends it), then the level loads. The level
    // then plays its own "startDialog" before the start window; its win plays the "afterword" dialog and comics before
    // the win popup.
    public class BriefingTests
    {
        private static string text(BaseObject window, string name)
        {
            return LevelSession.Text(window, name);
        }

        [Fact]
        public void TheForewordComicsAndDialogShowBeforeTheLevelAndTheirClicksLeadToIt()
        {
            try
            {
                // Earlier errors are dropped, so the last Assert.Empty counts only this test's
                // errors.
                BootedGame.TakeErrors();
                ComicsWindow comics = StorySession.OpenBriefing();
                // The briefing window is what sits on LevelObjects while the comics show.
                Assert.IsType<UIWindowBriefing>(BootedGame.FindByName("LevelObjects").GetComponent<UIWindowBriefing>());
                // No level is loaded while the comics and dialog run.
                Assert.Null(LevelObject.getLevelObject() as TaltedexLevel);
                Assert.Equal("comics3_1", comics.getChildByName<MeshAnimatorObject>("BackScreen").getResName().String);
                Assert.Equal("A storm gathers over the valley, and the berries are still on the bushes.", text(comics, "ComicsText"));
                // Back is off on the first picture.
                Assert.False(comics.getChildByName<NIButtonMesh>("BackComicsButton").isEnabled());

                // Next: the second picture, Back enabled; Back: the first again
                BootedGame.Click("NextComicsButton");
                // Two frames let the window take the click before it is checked.
                BootedGame.Frames(2);
                Assert.Equal("comics3_2", comics.getChildByName<MeshAnimatorObject>("BackScreen").getResName().String);
                Assert.Equal("Hermes flies down to help the farmers before the harvest is lost.", text(comics, "ComicsText"));
                BootedGame.Click("BackComicsButton");
                BootedGame.Frames(2);
                Assert.Equal("comics3_1", comics.getChildByName<MeshAnimatorObject>("BackScreen").getResName().String);
                Assert.Null(BootedGame.Find<TaltedexDialogWindow>());

                // Next on the last picture ends the comics: the dialog, its first line Hermes' (on the left), with the
                // player's name
                BootedGame.Click("NextComicsButton");
                // The first Next reaches the last picture and the second ends the comics. Five
                // frames give the dialog time to open.
                BootedGame.Frames(2);
                BootedGame.Click("NextComicsButton");
                BootedGame.Frames(5);
                TaltedexDialogWindow dialog = BootedGame.Find<TaltedexDialogWindow>();
                Assert.Equal("Greetings, " + BootedGame.PlayerName + "! The rain will ruin the berries.", text(dialog, "DialogText"));
                Assert.Equal("hermes", dialog.getChildByName<MeshAnimatorObject>("Character0").getResName().String);
                // The second speaker is shown from the first line on.
                Assert.True(dialog.getChildByName("Character1").isActive());
                // The box's first x, so its slide to the right can be measured.
                float leftBoxX = dialog.getChildByName("TextBox").transform.position.x;

                // a click: the farmer's line, the text box slides over to the right speaker; a click while it slides
                // is not taken
                StorySession.ClickThroughDialog(1);
                Assert.Equal("Help us gather them, messenger of the gods!", text(dialog, "DialogText"));
                // The same point ClickThroughDialog clicks, sent at once while the box still
                // slides.
                BootedGame.Click(new Vector3(0f, 1.5f, 0f));
                BootedGame.Frames(2);
                // The dialog is still open: that click did not end it.
                Assert.True(dialog.isActiveDeeply());
                // The box ends more than 1.8 units right of where it began.
                Assert.True(PlaySession.WaitUntil(() => dialog.getChildByName("TextBox").transform.position.x > leftBoxX + 1.8f, 1));
                // One line is left, so the level has not loaded yet.
                Assert.Null(LevelObject.getLevelObject() as TaltedexLevel);

                // the last click: the dialog goes, level 3 loads (the briefing's windows with the old scene)
                StorySession.ClickThroughDialog(1);
                TaltedexLevel level = StorySession.WaitForLevel();
                Assert.Null(BootedGame.Find<ComicsWindow>());
                // The three berry bushes of level 3.
                Assert.Equal(3, LevelSession.Bushes().Count);

                // the level's own start dialog over the darkened level, then its start window
                Assert.True(PlaySession.WaitUntil(() => BootedGame.Find<TaltedexDialogWindow>() != null, 3));
                Assert.True(TutorialManager.isDarkenMode);
                Assert.Equal("The bushes are over there. Hurry, before the storm!", text(BootedGame.Find<TaltedexDialogWindow>(), "DialogText"));
                // The left character slot is hidden in this dialog.
                Assert.False(BootedGame.Find<TaltedexDialogWindow>().getChildByName("Character0").isActive());
                // The start window waits until this dialog ends.
                Assert.Null(BootedGame.Find<LevelStartWindow>());
                StorySession.ClickThroughDialog(1);
                Assert.True(PlaySession.WaitUntil(() => BootedGame.Find<LevelStartWindow>() != null && BootedGame.Find<LevelStartWindow>().isActiveDeeply(), 2));
                Assert.Null(BootedGame.Find<TaltedexDialogWindow>());
                Assert.Equal("Gather 5 berries", text(BootedGame.Find<LevelStartWindow>(), "TaskText0"));
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                // Leave runs even on failure, so fog, popup or a held mouse button do not reach
                // the next test.
                StorySession.Leave();
            }
        }

        [Fact]
        public void SkippingTheComicsAsksFirstAndTheDialogsSkipButtonEndsIt()
        {
            try
            {
                StorySession.OpenBriefing();
                // Errors from opening the briefing are dropped; only those from the skip on are
                // checked.
                BootedGame.TakeErrors();

                // Skip before the last picture: the confirmation; No keeps the comics where it was
                BootedGame.Click("SkipComicsButton");
                // Sixty frames for the confirmation to open, and again for it to close.
                BootedGame.Frames(60);
                ConfirmationWindowMesh confirmation = BootedGame.Find<ConfirmationWindowMesh>();
                Assert.Equal("Skip the story?", text(confirmation, "FirstText"));
                // This is the confirmation's No.
                BootedGame.Click("Cancel_button");
                BootedGame.Frames(60);
                Assert.Null(BootedGame.Find<ConfirmationWindowMesh>());
                Assert.NotNull(BootedGame.Find<ComicsWindow>());
                Assert.Null(BootedGame.Find<TaltedexDialogWindow>());

                // Skip, Yes: the comics ends, the dialog begins
                BootedGame.Click("SkipComicsButton");
                BootedGame.Frames(60);
                // This is the confirmation's Yes.
                BootedGame.Click("Action_button");
                BootedGame.Frames(5);
                Assert.NotNull(BootedGame.Find<TaltedexDialogWindow>());

                // the dialog's Skip: no more lines, the level loads
                BootedGame.Frames(2);
                BootedGame.Click("SkipButton");
                Assert.Equal(3, StorySession.WaitForLevel().getLevelNum());
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                StorySession.Leave();
            }
        }

        [Fact]
        public void WinningTheLevelPlaysItsAfterwordBeforeTheWinPopup()
        {
            try
            {
                StorySession.PlayTutorial();
                BootedGame.TakeErrors();
                // Five clicks on one bush, one berry each, meet the task of five berries.
                for (int i = 0; i < 5; i++)
                {
                    LevelSession.ClickBush(1);
                }
                BootedGame.Frames(30);

                // the win is saved; the afterword dialog first, the popup waits
                Assert.True(LevelObject.getLevelObject().isCompleted());
                // The key carries the gameplay mode, as Prepare writes it for levels 1 and 2.
                Assert.True(Game2.Persistence.getBool(LevelSession.Mode + "_COMPLETED_LEVEL_3", false));
                TaltedexDialogWindow dialog = BootedGame.Find<TaltedexDialogWindow>();
                Assert.Equal("Well done, " + BootedGame.PlayerName + "! The harvest is safe.", text(dialog, "DialogText"));
                Assert.Null(BootedGame.Find<LevelWinPopup>());

                // a click: the afterword comics; its Next (its only picture): the comics goes, the win popup
                StorySession.ClickThroughDialog(1);
                ComicsWindow comics = BootedGame.Find<ComicsWindow>();
                Assert.Equal("The sun comes back over the valley. The harvest is safe.", text(comics, "ComicsText"));
                Assert.Null(BootedGame.Find<LevelWinPopup>());
                BootedGame.Click("NextComicsButton");
                BootedGame.Frames(5);
                Assert.Null(BootedGame.Find<ComicsWindow>());
                Assert.True(BootedGame.Find<LevelWinPopup>().isActiveDeeply());
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                StorySession.Leave();
            }
        }
    }
}
