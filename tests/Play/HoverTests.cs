using System.Linq;
using ni.animation.mesh;
using ni.game.based.text;
using taltedex;
using taltedex.ui;
using Tests.Game;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Play
{
    // The hover highlight: the pointer entering a level object adds the selector under it (ObjectSelector, from the
    // boot manager's hover listener), its colour the state of the object's work: green (idle0) when it can be done,
    // yellow (idle1) when its cost cannot be paid, red (idle2) when the way there is blocked; leaving takes it away.
    // The info popup over the object (LevelInfoPopup) names it and what its work needs, in words.
    public class HoverTests
    {
        private static string selectorOver(string name)
        {
            BootedGame.MoveTo(PlaySession.Centre(name));
            // Ten frames give the hover listener time to add the selector and the popup.
            BootedGame.Frames(10);
            GameObject selector = BootedGame.FindByName("MA: selectorsmall");
            return selector == null ? null : selector.GetComponent<MeshAnimator>().getCurrentSequenceName(true).String;
        }

        private static string popupText()
        {
            TaltedexLevelInfoPopup popup = BootedGame.Find<TaltedexLevelInfoPopup>();
            // Returns "" when there is no popup, so Contains fails as an assertion rather than
            // throwing. The texts are joined with "|".
            return popup == null ? "" : string.Join("|", popup.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        }

        [Fact]
        public void HoverAddsTheSelectorColouredByWhatTheWorkNeeds()
        {
            PlaySession.StartLevelTwo();
            Assert.Equal("idle0", selectorOver("logs"));
            Assert.Equal(PlaySession.Centre("logs").x, BootedGame.FindByName("MA: selectorsmall").transform.position.x, 2);
            string[] popup = TaltedexBootManager.myLevelMainUIWindow.myTaltedexLevelInfoPopup
                .GetComponentsInChildren<TextObjectTMP>().Select(text => text.getTextMesh().text).ToArray();
            Assert.Contains("Log pile", popup);
            Assert.Contains("Required:", popup);
            // A text starting with "%" would be a placeholder that was never replaced.
            Assert.DoesNotContain(popup, text => text.StartsWith("%"));
            // the workshop's first menu work costs 2 wood; there is none
            Assert.Equal("idle1", selectorOver("workshop"));
            // "logs2" lies beyond the stone, so its way is blocked.
            Assert.Equal("idle2", selectorOver("logs2"));
            // over production, the info popup says what it provides and how often: food every 3 s and a bread
            // (2 food) every 5 s, a berry every 4 s
            selectorOver("bakery");
            // "1 (3 " is one food every 3 s; ") + 2 (5 " is the bread's 2 food every 5 s.
            Assert.Contains("1 (3 ", popupText());
            Assert.Contains(") + 2 (5 ", popupText());
            selectorOver("field");
            Assert.Contains("1 (4 ", popupText());

            // This point lies off every object, so the selector must go away.
            BootedGame.MoveTo(new Vector3(0f, 3.5f, 0f));
            BootedGame.Frames(10);
            Assert.Null(BootedGame.FindByName("MA: selectorsmall"));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
