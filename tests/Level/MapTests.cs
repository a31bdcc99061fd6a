using Application;
using ni.game.based;
using ni.game.based.ui;
using ni.game.logic;
using taltedex.ui;
using Tests.Game;
using Xunit;

namespace Tests.Level
{
    // The level map (main menu Play → GOTO_MAP → Data/Windows/map as TaltedexMapWindow): the level buttons open up to
    // the first level not passed, the current one highlighted, the others locked; a level's hover popup; a click on a
    // level plays it.
    public class MapTests
    {
        [Fact]
        public void MapOpensTheLevelsUpToTheFirstNotPassedShowsALevelsInfoAndPlaysItOnClick()
        {
            LevelSession.ResetProgress();
            // Drains the errors of the reset, so the final check covers the map and the level.
            BootedGame.TakeErrors();
            TaltedexMapWindow map = LevelSession.OpenMap();
            // Opening the map stores its window path as the last map entered.
            Assert.Equal("Data/Windows/map", Game2.Persistence.getString(SystemStrings.str_lastMapEntered.String).String);

            // level 1, the one to play: open, its icon the current level's, under the selector
            NIButtonMesh level1 = map.getChildByName<NIButtonMesh>("PlayLevelButton1");
            Assert.True(level1.isEnabled());
            // mapico2 marks the current level, mapico1 a locked one (below).
            Assert.Equal("mapico2", level1.getResName().String);
            Assert.NotNull(BootedGame.FindByName("MA: mapselector"));
            // level 2: locked, without its number and stars
            NIButtonMesh level2 = map.getChildByName<NIButtonMesh>("PlayLevelButton2");
            Assert.False(level2.isEnabled());
            Assert.Equal("mapico1", level2.getResName().String);
            // A locked button hides its stars and its number.
            Assert.False(level2.getChildByName("starsIcon").isActive());
            Assert.False(level2.getChildByName("PlayLevelText2").isActive());
            Assert.Equal("Levels passed: 0 of 4", LevelSession.Text(map, "InfoText"));

            // the mouse over level 1: after the popup's delay, its info
            BootedGame.MoveTo(BootedGame.Centre(level1.gameObject));
            // 30 frames to pass the popup's hover delay.
            BootedGame.Frames(30);
            MapInfoPopup popup = BootedGame.Find<MapInfoPopup>();
            Assert.True(popup.isActiveDeeply());
            // Every text in the popup joined, so the checks do not depend on which child holds
            // which line.
            string texts = string.Join("|", System.Array.ConvertAll(popup.GetComponentsInChildren<TMPro.TMP_Text>(), t => t.text));
            Assert.Contains("Level 1", texts);
            Assert.Contains("Played: 0", texts);

            // a click on it (PLAY_LEVEL) plays that level
            BootedGame.Click(BootedGame.Centre(level1.gameObject));
            // 200 frames for the level to load, as in PlayFromMap.
            BootedGame.Frames(200);
            Assert.Equal(1, LevelObject.getLevelObject().getLevelNum());
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
