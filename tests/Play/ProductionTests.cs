using System.Collections.Generic;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.logic;
using ni.game.logic.features;
using ni.ui;
using ni.utils.str;
using Tests.Game;
using TMPro;
using UnityEngine;
using Xunit;

namespace Tests.Play
{
    // What runs by itself in level 2: the field's "autoproduction" feature (a repeating timer with its progress bar
    // shown on hover) gives a berry each time it fills; the bakery's production feature bakes a bread after its period (an item
    // entity bound to its own descriptor) and adds food every few seconds, the "+1" flying up from it; the log pile's
    // indicator is lit while its work can be paid and reached.
    public class ProductionTests
    {
        private static ProgressBarControl bar(string name)
        {
            // Throws if the object has no progress bar; with several, the first is returned.
            return PlaySession.View(PlaySession.Entity(name)).GetComponentsInChildren<ProgressBarControl>()[0];
        }

        [Fact]
        public void TheFieldsTimerGivesBerriesAndTheBakeryBakesBreadAndFood()
        {
            PlaySession.StartLevelTwo();
            ProgressBarControl fieldBar = bar("field");
            Assert.True(fieldBar.isActiveDeeply());
            PlaySession.Seconds(2);
            // Two seconds in, the bar is about half full, matching a berry every 4 s.
            Assert.InRange(fieldBar.getNormalizedCurrentValue(), 0.3f, 0.7f);
            Assert.Equal(0, PlaySession.Var("berries"));
            // The first berry comes within the remaining time of the first period, and the second
            // one period later.
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("berries") == 1, 2.5f));
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("berries") == 2, 4.5f));

            // food every 3 s, with its label flying up from the bakery
            Assert.True(PlaySession.Var("food") >= 1);
            // Waits 3.5 s to cover one 3 s food period.
            Assert.True(PlaySession.WaitUntil(() => BootedGame.Find<FlyingResourceCountWindow>() != null, 3.5f));
            FlyingResourceCountWindow label = BootedGame.Find<FlyingResourceCountWindow>();
            Assert.Equal("+1", label.GetComponentsInChildren<TMP_Text>()[0].text);

            // the bread, after 5 s: made for its role, bound, its click takes it
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Entity("bread") != null, 3));
            GameEntity bread = Game2Entities("bread")[0];
            int food = PlaySession.Var("food");
            PlaySession.Seconds(0.5f);
            Vector3 centre = BootedGame.Centre(PlaySession.View(bread).gameObject);
            BootedGame.MoveTo(centre);
            BootedGame.Click(centre);
            BootedGame.Frames(5);
            // Uses >= because the 3 s food timer may add more while the bread is being taken.
            Assert.True(PlaySession.Var("food") >= food + 2);
            // Taking the bread removes its entity.
            Assert.Empty(Game2Entities("bread"));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheLogPilesIndicatorIsLitWhileItsWorkCanBeDoneAndReached()
        {
            PlaySession.StartLevelTwo();
            PlaySession.Seconds(0.5f);
            // Here idle1 is the lit state and idle0 the dark one.
            Assert.Equal("idle1", indicator("logs"));
            // beyond the stone: no way there
            Assert.Equal("idle0", indicator("logs2"));
            Assert.Empty(BootedGame.TakeErrors());
        }

        private static string indicator(string name)
        {
            foreach (MeshAnimator part in PlaySession.View(PlaySession.Entity(name)).GetComponentsInChildren<MeshAnimator>())
            {
                if (part.getName().String == "questready")
                {
                    return part.getCurrentSequenceName(true).String;
                }
            }
            // Returns null when the object has no "questready" part.
            return null;
        }

        private static List<GameEntity> Game2Entities(string role)
        {
            return Application.Game2.Descriptors.getEntitiesWithRole(Str.create(role));
        }
    }
}
