using System.Collections.Generic;
using Application;
using ni.game.based;
using ni.game.based.ui;
using taltedex.ui;
using taltedex.ui.extra;
using Tests.Game;
using Tests.Level;
using Xunit;

namespace Tests.Extra
{
    // The extra content box of the collector's edition (its main menu, Data/Windows/mainMenuCE: ExtraBoxButton →
    // OPEN_EXTRA_BOX → Data/Windows/extraBox as ExtraBoxWindow): the level guides, the concept art and the music of
    // Config/extraContent; the standard edition's menu has no such button.
    public class ExtraBoxTests
    {
        [Fact]
        public void TheCollectorsEditionMenuOpensTheExtraBoxWithItsGuidesArtAndMusic()
        {
            // (a new player's progress: only level 1 open)
            LevelSession.ResetProgress();
            // The standard edition's menu has no such button.
            Assert.Null(BootedGame.BackToMainMenu().getChildByName("ExtraBoxButton"));
            // The collector's edition holds only inside the using.
            using (ExtraSession.CollectorsEdition())
            {
                BootedGame.BackToMainMenu();
                // Errors logged so far are taken away, so the last assertion covers only this
                // visit.
                BootedGame.TakeErrors();
                BootedGame.Click("ExtraBoxButton");
                BootedGame.Frames(60);
                ExtraBoxWindow box = BootedGame.Find<ExtraBoxWindow>();
                Assert.True(box.isActiveDeeply());

                // the guides first: a row per standard level, the bonus levels' title, a row per bonus level
                List<BaseObject> guides = ExtraSession.Items(box);
                int levels = Configuration.GetLevelsNumber();
                // A row per standard level, a row per bonus level, and one for the bonus levels'
                // title.
                Assert.Equal(levels + Configuration.GetExtraLevelsNumber() + 1, guides.Count);
                Assert.Equal("Level 1", ExtraSession.Text(guides[0], "level_txt"));
                Assert.True(guides[0].getChildByName<NIButtonMesh>("level_btn").isEnabled());
                Assert.False(guides[1].getChildByName<NIButtonMesh>("level_btn").isEnabled());
                Assert.Equal("Bonus levels", ExtraSession.Text(guides[levels], "TextLabel"));
                // every level passed: the last levels' guide buttons open too
                for (int level = 1; level <= levels; level++)
                {
                    // Persistence outlives the test; the next test resets progress before it
                    // starts.
                    Game2.Persistence.SetValue(LevelSession.Mode + "_COMPLETED_LEVEL_" + level, true);
                }
                // Opening the guides again rebuilds the list, so the new completion flags are
                // read.
                BootedGame.Click("GuideButton");
                BootedGame.Frames(10);
                // levels - 1 is the last standard level; levels + 1 is the first bonus level, just
                // after the title row.
                foreach (int row in new[] { levels - 1, levels + 1 })
                {
                    NIButtonMesh button = ExtraSession.Items(box)[row].getChildByName<NIButtonMesh>("level_btn");
                    Assert.True(button.isEnabled());
                    // its picture's frame (1 x 0.8), not the dot an animation missing from the data gives
                    Assert.Equal(0.8f, button.getHoverCollider().bounds.size.y, 2);
                }

                BootedGame.Click("ConceptArtButton");
                BootedGame.Frames(10);
                Assert.Equal("Concept art", ExtraSession.Text(box, "subTitle"));
                List<BaseObject> art = ExtraSession.Items(box);
                Assert.Single(art);
                Assert.Equal("smextraart1", art[0].getChildByName<MeshAnimatorObject>("icon").getResName().String);
                // its picture full screen, closed by a click
                BootedGame.Click("FullscreenButton");
                BootedGame.Frames(60);
                Assert.NotNull(BootedGame.Find<ArtViewWindow>());
                // A click at the origin is enough to close the full-screen view.
                BootedGame.Click(new UnityEngine.Vector3(0f, 0f, 0f));
                BootedGame.Frames(30);
                Assert.Null(BootedGame.Find<ArtViewWindow>());

                BootedGame.Click("MusicButton");
                BootedGame.Frames(10);
                List<BaseObject> music = ExtraSession.Items(box);
                Assert.Single(music);
                Assert.Equal("Main theme", ExtraSession.Text(music[0], "composition_txt"));
                Assert.Equal("00:01", ExtraSession.Text(music[0], "trackTime"));
                // Play: the track of Extra/Audio/Mp3 plays, Pause takes Play's place
                BootedGame.Click("PlayButton");
                BootedGame.Frames(10);
                Assert.Equal("theme", Game2.GameRegistry.getSEPath().String);
                Assert.Equal("Extra/Audio/Mp3", Game2.GameRegistry.getSEFolder());
                Assert.False(Game2.GameRegistry.isSEPaused());
                Assert.True(music[0].getChildByName("PauseButton").isActive());
                Assert.False(music[0].getChildByName("PlayButton").isActive());
                BootedGame.Click("PauseButton");
                BootedGame.Frames(10);
                Assert.True(Game2.GameRegistry.isSEPaused());
                Assert.True(music[0].getChildByName("PlayButton").isActive());

                BootedGame.Click("BackButton");
                BootedGame.Frames(30);
                Assert.Null(BootedGame.Find<ExtraBoxWindow>());
                // No error logged during the whole visit.
                Assert.Empty(BootedGame.TakeErrors());
            }
            // Back to the menu after the using, so later tests start from the standard edition's
            // menu.
            BootedGame.BackToMainMenu();
        }

        // A guide's row is as tall as its text (setItemHeight); the lists shown after it have their own template's rows
        // again: the guide list as on the first visit, each row opening its own guide, the concept art's row as before.
        [Fact]
        public void AfterAGuideTheListsHaveTheirOwnRowsAgain()
        {
            LevelSession.ResetProgress();
            using (ExtraSession.CollectorsEdition())
            {
                BootedGame.BackToMainMenu();
                BootedGame.Click("ExtraBoxButton");
                BootedGame.Frames(60);
                ExtraBoxWindow box = BootedGame.Find<ExtraBoxWindow>();
                for (int level = 1; level <= Configuration.GetLevelsNumber(); level++)
                {
                    Game2.Persistence.SetValue(LevelSession.Mode + "_COMPLETED_LEVEL_" + level, true);
                }
                BootedGame.Click("ConceptArtButton");
                BootedGame.Frames(10);
                // Taken before any guide is opened, as the row height to compare with later.
                float artY = ExtraSession.Items(box)[0].transform.localPosition.y;
                BootedGame.Click("GuideButton");
                BootedGame.Frames(10);
                // The guide rows as on the first visit, before a guide resizes any of them.
                List<float> rows = ExtraSession.Items(box).ConvertAll(row => row.transform.localPosition.y);

                BootedGame.Click(BootedGame.Centre(ExtraSession.Items(box)[0].getChildByName("level_btn").gameObject));
                BootedGame.Frames(10);
                Assert.Equal("Guide: level 1", ExtraSession.Text(box, "subTitle"));
                BootedGame.Click("guidesMenuButton");
                BootedGame.Frames(10);
                Assert.Equal(rows, ExtraSession.Items(box).ConvertAll(row => row.transform.localPosition.y));
                // Row 2 is level 3: rows start at level 1.
                BootedGame.Click(BootedGame.Centre(ExtraSession.Items(box)[2].getChildByName("level_btn").gameObject));
                BootedGame.Frames(10);
                Assert.Equal("Guide: level 3", ExtraSession.Text(box, "subTitle"));

                BootedGame.Click("ConceptArtButton");
                BootedGame.Frames(10);
                Assert.Equal(artY, ExtraSession.Items(box)[0].transform.localPosition.y);
                BootedGame.Click("BackButton");
                BootedGame.Frames(30);
            }
            BootedGame.BackToMainMenu();
        }
    }
}
