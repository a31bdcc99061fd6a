using ni.game.based;
using ni.game.based.text;
using ni.game.based.ui;
using ni.ui;
using taltedex.ui;
using Tests.Game;
using UnityEngine;
using Xunit;

namespace Tests.Menu
{
    // The credits: the options window's AuthorsButton opens the AuthorsWindow, which lists the %credits_N% lines and the
    // copyright, scrolls them by itself, and goes back to the options.
    public class CreditsTests
    {
        [Fact]
        public void AuthorsButtonShowsTheScrollingCreditsAndBackReturnsToTheOptions()
        {
            BootedGame.BackToMainMenu();
            // Drains errors logged before this test, so the final check sees only its own.
            BootedGame.TakeErrors();
            BootedGame.Click("OptionsButton");
            BootedGame.Frames(60);
            OptionsWindow options = BootedGame.Find<OptionsWindow>();
            BootedGame.Click("AuthorsButton");
            BootedGame.Frames(60);
            AuthorsWindow authors = BootedGame.Find<AuthorsWindow>();
            Assert.NotNull(authors);
            // The options window stays, but it is inactive under the authors.
            Assert.False(options.isActiveDeeply());

            // the credits lines, the copyright, then 10 empty lines that let the last ones scroll out
            NISlideAreaNew area = authors.getChildByName<NISlideAreaNew>("NISlideAreaNew");
            IGridLayout lines = area.getContentContainer();
            string[] expected = { "Taltedex", "Bridevik", "© Bridevik" };
            // Views 0 to 2 hold the texts, views 3 to 11 are empty, and there is no view 12.
            for (int i = 0; i < 12; i++)
            {
                string text = ((BaseObject)lines.getVisibleItemView(i)).getChildByName<TextObjectTMP>("lineText").getTextMesh().text;
                Assert.Equal(i < expected.Length ? expected[i] : string.Empty, text);
            }
            Assert.Null(lines.getVisibleItemView(12));

            // it scrolls down by itself, over 1.2 s a credits line
            Transform content = ((BaseObject)lines).transform;
            // A rising local y of the content after 60 frames shows the scrolling.
            float before = content.localPosition.y;
            BootedGame.Frames(60);
            Assert.True(content.localPosition.y > before);

            BootedGame.Click("BackButton");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<AuthorsWindow>());
            Assert.True(options.isActiveDeeply());
            // Back re-enables the button that opened the window.
            Assert.True(options.getChildByName<NIButtonMesh>("AuthorsButton").isEnabled());
            // A second Back closes the options too, leaving the main menu.
            BootedGame.Click("BackButton");
            BootedGame.Frames(60);
            Assert.Null(BootedGame.Find<OptionsWindow>());
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
