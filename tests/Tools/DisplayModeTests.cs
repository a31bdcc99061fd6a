using Application;
using ni.game.based.ui;
using ni.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Tools
{
    // The display mode (Game.ScreenManager, Game2.AudioController) as the options window's full screen box switches it:
    // windowed is the display's size over 1.1, set five frames later, then the windows hear of the new resolution.
    public class DisplayModeTests
    {
        [Fact]
        public void TheFullScreenBoxSetsTheWindowedResolutionFiveFramesLaterAndFullScreenBack()
        {
            BootedGame.BackToMainMenu();
            BootedGame.TakeErrors();
            // a monitor the machine does not have: the first display
            PlayerPrefs.SetInt("UnitySelectMonitor", 3);
            BootedGame.Click("OptionsButton");
            BootedGame.Frames(60);
            OptionsWindow options = BootedGame.Find<OptionsWindow>();
            NICheckboxMesh fullScreen = options.getChildByName<NICheckboxMesh>("fullscreenCheckbox");
            // Counts the resolution events, to show the windows are told only once the windowed
            // size is applied.
            int resolutionEvents = 0;
            ni.events.IListenerHolder listener = Game2.Events.registerListener<global::App.Events.ScreenResolutionAppliedEvent>(delegate { resolutionEvents++; });
            try
            {
                BootedGame.Click(fullScreen.transform.position);
                // Three frames in, the screen is still full screen at 1920 with no event; the
                // windowed size comes later.
                BootedGame.Frames(3);
                Assert.Equal(1920, Screen.width);
                Assert.True(Screen.fullScreen);
                Assert.Equal(0, resolutionEvents);
                BootedGame.Frames(3);
                // The display's size over 1.1, truncated: 1920 / 1.1 = 1745.45 and 1080 / 1.1 =
                // 981.8.
                Assert.Equal(1745, Screen.width);
                Assert.Equal(981, Screen.height);
                Assert.False(Screen.fullScreen);
                // the windows hear of the new resolution (UIWindowBase.onChangeScreenSize)
                Assert.True(resolutionEvents > 0);
            }
            finally
            {
                // The listener is removed first so the restore is not counted. The monitor choice
                // is set back to the first display, and the box clicked again for full screen.
                listener.unlisten();
                PlayerPrefs.SetInt("UnitySelectMonitor", 0);
                BootedGame.Click(fullScreen.transform.position);
                // Ten frames, more than the five the mode switch waits.
                BootedGame.Frames(10);
            }
            Assert.Equal(1920, Screen.width);
            Assert.Equal(1080, Screen.height);
            Assert.True(Screen.fullScreen);
            BootedGame.Click("BackButton");
            BootedGame.Frames(60);
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
