using System.Collections.Generic;
using Application;
using EditorEvents;
using Gameplay;
using ni.animation.mesh;
using ni.game.based;
using ni.utils;
using ni.utils.str;
using Tests.Game;
using Tests.Play;
using UnityEngine;
using Xunit;

namespace Tests.Actions
{
    // What actions show and play (level 4). The fountain's chain fires a firework from a prefab at its "effect" dot
    // for two seconds ("createParticleEffect", Prefabs/buildingFirework), rings it with blue circles
    // ("circlesEffect"), goes on past the faith effect ("createFaithInGodsEffect"), lightens the level's darkness
    // ("changeDarknessAlpha", Config/LevelsWeather) and clears the fog's second layer over its level-string time
    // ("clearFOW"). The sawmill, at the level's start, keeps showing over itself the icon of what its menu makes while a
    // work somewhere costs more of it than there is ("createIconsCarousel"), and hides it while its menu is open. The
    // music box plays a looped tune for two seconds ("playSound" / "stopSound").
    public class HintActionsTests
    {
        /// <summary>
        /// Unity names an instantiated prefab after its source with "(Clone)" added, so this finds
        /// the fountain's firework by its instance; null when none is alive.
        /// </summary>
        private static PrefabObject firework()
        {
            foreach (PrefabObject prefab in Object.FindObjectsOfType<PrefabObject>())
            {
                if (prefab.getPrefabInstance() != null && prefab.getPrefabInstance().name == "buildingFirework(Clone)")
                {
                    return prefab;
                }
            }
            return null;
        }

        private static int circles(GameEntity entity)
        {
            int count = 0;
            foreach (Transform child in ActionsSession.Mesh(entity).transform)
            {
                // Only active children count, so a circle that is made and then hidden is not
                // counted.
                if (child.gameObject.activeInHierarchy && child.name == "circle_blue")
                {
                    count++;
                }
            }
            return count;
        }

        [Fact]
        public void TheFountainFiresAFireworkRingsItselfLightensTheDarknessAndClearsTheFog()
        {
            ActionsSession.StartLevelFour();
            GameEntity fountain = PlaySession.Entity("fountain");
            Material darkness = BootedGame.FindByName("darkness").GetComponent<MeshRenderer>().sharedMaterial;
            // The darkness starts at alpha 0.6; the chain must bring it to 0.2 (checked below).
            Assert.Equal(0.6f, darkness.GetColor("_HSLAAdjust").a, 3);
            MeshAnimator fog = ActionsSession.Mesh(NameComponent.GetEntitiesByName(Str.create("fog"))[0]);
            Assert.Equal(128, fog.getFOWColorsBuffer()[0].a);
            PlaySession.Click("fountain");

            // The 0.2 s limits make these steps prove order and timing: firework and first circle
            // come at once, then the light, the fog and the third circle.
            Assert.True(PlaySession.WaitUntil(() => firework() != null, 0.2f));
            PrefabObject shown = firework();
            Assert.True(shown.getPrefabInstance().GetComponent<ParticleSystem>().isPlaying);
            Vector3 effect = DotManager.GetDotPosition(fountain, Str.create("effect"));
            // The casts drop z, so only the on-screen position must match the "effect" dot.
            Assert.True(((Vector2)effect - (Vector2)shown.transform.localPosition).magnitude < 0.05f);
            Assert.True(PlaySession.WaitUntil(() => circles(fountain) == 1, 0.2f));

            Assert.True(PlaySession.WaitUntil(() => System.Math.Abs(darkness.GetColor("_HSLAAdjust").a - 0.2f) < 0.001f, 0.3f));
            Assert.True(PlaySession.WaitUntil(() => fog.getFOWColorsBuffer()[0].a == 0, 1.5f));
            Assert.True(PlaySession.WaitUntil(() => circles(fountain) == 3, 1.5f));
            // The firework lasts two seconds; once it is gone, firework() must also find nothing
            // left in the scene.
            Assert.True(PlaySession.WaitUntil(() => !shown.isAlive(), 1));
            Assert.Null(firework());
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheSawmillShowsWhatTheFenceLacksAndHidesItWhileItsMenuIsOpen()
        {
            ActionsSession.StartLevelFour();
            GameEntity sawmill = PlaySession.Entity("sawmill");
            GameObject background = null;
            // The icon appears only while a work lacks the sawmill's product, so this may take
            // several seconds after the start.
            Assert.True(PlaySession.WaitUntil(() => (background = BootedGame.FindByName("iconBackground")) != null, 8));
            Assert.Same(ActionsSession.Mesh(sawmill).transform, background.transform.parent);
            // The name check below makes sure index 1 is the icon; a change in the order of the
            // children fails there.
            MeshAnimatorObject icon = background.GetComponentsInChildren<MeshAnimatorObject>()[1];
            Assert.Equal("icon", icon.name);
            Assert.Equal("plankico", icon.getResName().String);

            // the menu open: the icon goes and does not come back meanwhile
            PlaySession.Click("sawmill");
            Assert.True(PlaySession.WaitUntil(() => BootedGame.FindByName("iconBackground") == null, 1));
            // Eight seconds matches the first wait, so an icon coming back on the same schedule
            // would have shown by now.
            PlaySession.Seconds(8);
            Assert.Null(BootedGame.FindByName("iconBackground"));
            // its menu makes the planks: the worker brings them home
            MenuTests.ClickMenuButton("plankico");
            Assert.True(PlaySession.WaitUntil(() => PlaySession.Var("planks") == 1, 15));
            Assert.Empty(BootedGame.TakeErrors());
        }

        [Fact]
        public void TheMusicBoxPlaysItsTuneForTwoSeconds()
        {
            ActionsSession.StartLevelFour();
            GameEntity box = PlaySession.Entity("musicbox");
            PlaySession.Click("musicbox");
            // Two frames let the click's chain store the tune in the blackboard; if the entry is
            // not an AudioSource, `as` gives null and the next line throws.
            BootedGame.Frames(2);
            AudioSource tune = EntityUtils.getObjectFromBlackboard(box, Str.create("tune")) as AudioSource;
            Assert.True(tune.isPlaying);
            Assert.True(tune.loop);
            // Still playing at 1.5 s and stopped by 2.5 s brackets the two seconds.
            PlaySession.Seconds(1.5f);
            Assert.True(tune.isPlaying);
            Assert.True(PlaySession.WaitUntil(() => !tune.isPlaying, 1));
            Assert.Empty(BootedGame.TakeErrors());
        }
    }
}
