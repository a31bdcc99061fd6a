using Application;
using ni.animation.mesh;
using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.game.briefings;
using ni.game.tutorial;
using taltedex;
using taltedex.ui;
using Tests.Game;
using Tests.Level;
using Tests.Play;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
    // The tutorial script of level 3 (Config/scenarios, level "3", type "tutorial"): SceneBaseObject loads it with the
    // level (DataModel.getLevelScenarios → ManuscriptEngine), BaseBootManager.Update runs it a command a frame. It waits
    // for the start window to close (findByName "ClickToStartText") and the first click, then opens the tutorial fog
    // (openTransparentFog: TutorialManager's SystemTop window, which keeps the level from the clicks), shows
    // Hermes' face box (faceTutorialBox), the tutorial box over a bush (tutorialBox: TaltedexTutorialWindow,
    // Data/Windows/Tutorial), each until a click (waitForClick), a speech box for a while (dialogBox: DialogBox,
    // Data/Windows/DialogBox), and ends with the engine library script "endTutorial" (Config/engineScripts:
    // closeTransparentFog), which is also where TaltedexLevel sends it when the player hides the tips.
    public class TutorialTests
    {
        private static string text(BaseObject box, string name)
        {
            return box.getChildByName<TextObjectTMP>(name).getTextMesh().text;
        }

        [Fact]
        public void TheTutorialWaitsForTheStartThenShowsEachBoxUntilAClickAndGivesTheLevelBack()
        {
            try
            {
                // The start dialog is clicked by hand instead of calling StartLevel, so the start
                // window stays open below.
                StorySession.PlayBriefing();
                StorySession.ClickThroughDialog(1);
                Assert.True(PlaySession.WaitUntil(() => BootedGame.Find<LevelStartWindow>() != null && BootedGame.Find<LevelStartWindow>().isActiveDeeply(), 3));
                BootedGame.TakeErrors();
                // while the start window shows, the script waits
                BootedGame.Frames(60);
                Assert.Null(BootedGame.Find<FaceTutorialBox>());
                Assert.False(TutorialManager.isFogScreenOpened());

                // Start closes the window with the first click, which is what the script waits
                // for.
                LevelSession.Start();
                Assert.True(PlaySession.WaitUntil(() => BootedGame.Find<FaceTutorialBox>() != null, 2));
                // Two frames before the box's text is read.
                BootedGame.Frames(2);
                Assert.Equal("I am Hermes. Let me show you how to gather in the rain.", text(BootedGame.Find<FaceTutorialPopup>(), "Text"));
                Assert.True(TutorialManager.isFogScreenOpened());

                // the fog takes the level's clicks: a click on a bush gathers nothing, but it is the click the box waits for
                LevelSession.ClickBush(1);
                BootedGame.Frames(5);
                // Zero berries: the fog kept the click from the bush.
                Assert.Equal(0, LevelSession.Berries());
                Assert.Null(BootedGame.Find<FaceTutorialBox>());
                TaltedexTutorialWindow box = BootedGame.Find<TaltedexTutorialWindow>();
                Assert.Equal("Click a berry bush to gather its berries.", text(box, "TutorialText"));
                // The checkbox starts unchecked while the tips are on.
                Assert.False(box.getChildByName<NICheckboxMesh>("HideTutorialsCheckbox").isChecked());
                Assert.True(box.getChildByName("ClickToContinueText").isActive());
                Assert.True(box.getChildByName("MouseIcon").isActive());
                // the frame fits the text; the box keeps away from the bush it points at
                MeshAnimator frame = box.getChildByName<MeshAnimator>("TooltipMainWindow");
                // The frame is wider than the text it holds.
                Assert.True(frame.calculateMaxAABB().size.x > box.getChildByName<TextObjectTMP>("TutorialText").getTextWidth());
                Vector3 bush = BootedGame.Centre(PlaySession.View(LevelSession.Bushes()[1]).gameObject);
                Assert.True(Vector2.Distance(box.transform.position, bush) > 1.5f);

                // a click: the speech box, which does not wait for a click (no "click to continue")
                BootedGame.Click(LevelSession.Ground);
                BootedGame.Frames(5);
                Assert.Null(BootedGame.Find<TaltedexTutorialWindow>());
                DialogBox speech = BootedGame.Find<DialogBox>();
                Assert.Equal("The rain stops after three berries.", text(speech, "TutorialText"));
                Assert.False(speech.getChildByName("ClickToContinueText").isActive());

                // after its time, the tutorial's end (endTutorial): the fog and the box go; the level takes clicks
                Assert.True(PlaySession.WaitUntil(() => !TutorialManager.isFogScreenOpened(), 2));
                BootedGame.Frames(2);
                Assert.Null(BootedGame.Find<DialogBox>());
                // Without fog, one click on a bush gives one berry.
                LevelSession.ClickBush(1);
                Assert.Equal(1, LevelSession.Berries());
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                StorySession.Leave();
            }
        }

        [Fact]
        public void HidingTheTipsEndsTheTutorialAndKeepsItOffTheNextPlay()
        {
            try
            {
                StorySession.StartLevel();
                Assert.True(PlaySession.WaitUntil(() => BootedGame.Find<FaceTutorialBox>() != null, 2));
                // Five frames, then a click answers the face box, so the tutorial box opens.
                BootedGame.Frames(5);
                BootedGame.Click(LevelSession.Ground);
                BootedGame.Frames(5);
                BootedGame.TakeErrors();

                // the box's "hide tips" checkbox (let through the fog): saved at once; that click is not the one the
                // box waits for
                TaltedexTutorialWindow box = BootedGame.Find<TaltedexTutorialWindow>();
                NICheckboxMesh hide = box.getChildByName<NICheckboxMesh>("HideTutorialsCheckbox");
                // The mouse is moved first, so the checkbox is hovered as under a player's mouse
                // before the click.
                BootedGame.MoveTo(BootedGame.Centre(hide.gameObject));
                BootedGame.Click(BootedGame.Centre(hide.gameObject));
                BootedGame.Frames(5);
                Assert.True(hide.isChecked());
                // The default is true, so false here shows the flag was saved.
                Assert.False(Game2.Persistence.GetBool("CURRENT_HINT_CHECKBOX_STATE", true));
                // The box is still open: the checkbox click did not count as the awaited click.
                Assert.True(box.isActiveDeeply());

                // the next click: the script skips to its closing commands, no speech box
                BootedGame.MoveTo(LevelSession.Ground);
                BootedGame.Click(LevelSession.Ground);
                BootedGame.Frames(5);
                Assert.False(TutorialManager.isFogScreenOpened());
                Assert.Null(BootedGame.Find<TaltedexTutorialWindow>());
                Assert.Null(BootedGame.Find<DialogBox>());

                // played again with the tips off: no tutorial
                StorySession.Prepare(false);
                // The "prepared" forms are used because OpenBriefing calls Prepare(), which would
                // turn the tips back on.
                StorySession.OpenPreparedBriefing();
                StorySession.PlayOpenBriefing();
                StorySession.StartLoadedLevel();
                // 120 frames, longer than the tutorial needed to show its face box.
                BootedGame.Frames(120);
                Assert.Null(BootedGame.Find<FaceTutorialBox>());
                Assert.False(TutorialManager.isFogScreenOpened());
                // A bush gathers at once: no fog is over the level.
                LevelSession.ClickBush(0);
                Assert.Equal(1, LevelSession.Berries());
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                StorySession.Leave();
            }
        }
    }
}
