using System.Collections.Generic;
using Application;
using Behaviours;
using ni.game.based;
using taltedex;
using Tests.Game;
using Tests.Level;
using Tests.Play;
using UnityEngine;
using Xunit;

namespace Tests.Story
{
    // The weather of a level (Config/LevelsWeather: level 3 rain, "raindrop" particles, lightning, darkness 0.25):
    // LevelObject.createWeatherEffects as the level loads — the rain particles (ParticleSystems/ps_rain) over the ground
    // and the looping "rain" sound, lightning every 10-15 s of play (ps_lightning particles, the "lighting" sound, the camera's flash), the
    // darkness quad; the level's "weather.stop" trigger (3 berries) stops the rain and the lightning. And the level's
    // repeating sounds (Config/LevelSounds): the frogs of the pond (label "pond") croak now and then from their audio set
    // (Config/soundsRegistry) until the berries reach 3.
    public class WeatherTests
    {
        /// <summary>
        /// Clip names of the sounds now playing on the holder object's audio sources. A source with
        /// no clip is skipped, so the list can be empty.
        /// </summary>
        private static List<string> playing()
        {
            List<string> names = new List<string>();
            foreach (AudioSource source in GameObject.Find(DataStore.HolderName).GetComponents<AudioSource>())
            {
                if (source.isPlaying && source.clip != null)
                {
                    names.Add(source.clip.name);
                }
            }
            return names;
        }

        /// <summary>
        /// Only the direct children of the ground layer that carry a ParticlesObject, in child
        /// order. Before the first lightning the rain is the only one, so index 0 is the rain.
        /// </summary>
        private static List<ParticlesObject> particles(TaltedexLevel level)
        {
            List<ParticlesObject> found = new List<ParticlesObject>();
            foreach (Transform child in level.GridgroundLayer.transform)
            {
                ParticlesObject particlesObject = child.GetComponent<ParticlesObject>();
                if (particlesObject != null)
                {
                    found.Add(particlesObject);
                }
            }
            return found;
        }

        /// <summary>
        /// Three bush clicks, one berry each, so the total reaches the trigger's 3. The five frames
        /// let the trigger's effects be in place before the asserts that follow.
        /// </summary>
        private static void gatherThreeBerries()
        {
            for (int i = 0; i < 3; i++)
            {
                LevelSession.ClickBush(0);
            }
            BootedGame.Frames(5);
        }

        [Fact]
        public void RainFallsWithLightningAndDarknessUntilItsTriggerStopsIt()
        {
            try
            {
                TaltedexLevel level = StorySession.PlayTutorial();
                // Clears the errors logged while the level loaded, so the final check only sees
                // errors from this test's play.
                BootedGame.TakeErrors();

                // the rain over the level, as LevelsWeather sets it, and its sound
                ParticlesObject rain = particles(level)[0];
                Assert.True(rain.loop);
                Assert.True(rain.ParticleSystem.isPlaying);
                Assert.Equal(new Vector3(0f, 14f, -150f), rain.transform.localPosition);
                Assert.Equal(200f, rain.ParticleSystem.emission.rateOverTime.constant);
                Assert.Equal(10f, rain.ParticleSystem.main.startSpeed.constant);
                Assert.Contains("rain", playing());
                // the darkness: a quad over the level with the fog material and the black pixel
                MeshRenderer darkness = level.GridgroundLayer.transform.Find("darkness").GetComponent<MeshRenderer>();
                Assert.Contains("FogShaderMaterial", darkness.sharedMaterial.name);
                Assert.NotNull(darkness.sharedMaterial.mainTexture);

                // a lightning within 15 s of play: its particles and its sound
                Assert.True(PlaySession.WaitUntil(() => playing().Contains("lighting"), 16));
                // Two particle objects: the rain and the lightning's.
                Assert.Equal(2, particles(level).Count);
                // its camera flash: the camera's HsbaEffect (the colour filter) lightens, then is back to 0 as the flash ends
                HsbaEffect filter = Game2.GameCamera().GetComponent<HsbaEffect>();
                // The flash has to show within 0.1 s of the sound. It then has 1.2 s to fall back
                // to exactly 0, not merely near it.
                Assert.True(PlaySession.WaitUntil(() => filter.HslaAdjust.z > 0.1f, 0.1f));
                Assert.True(PlaySession.WaitUntil(() => filter.HslaAdjust.z == 0f, 1.2f));

                // the third berry: the rain no longer loops, its sound stops, no more lightning
                gatherThreeBerries();
                Assert.Equal(3, LevelSession.Berries());
                Assert.False(rain.loop);
                Assert.DoesNotContain("rain", playing());
                // A pause before the wait, so the 16 s that follow cover a full lightning interval
                // after the trigger.
                PlaySession.Seconds(1.1f);
                Assert.False(PlaySession.WaitUntil(() => playing().Contains("lighting"), 16));
                // Three berries stop the weather but do not complete the tutorial level.
                Assert.False(level.isCompleted());
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                // Left in a finally, so a failed assert does not leave the level loaded for the
                // next test in the shared game.
                StorySession.Leave();
            }
        }

        [Fact]
        public void TheFrogsCroakFromTheirAudioSetUntilTheThirdBerry()
        {
            try
            {
                StorySession.PlayTutorial();
                BootedGame.TakeErrors();
                // A croak is any clip of this set playing.
                string[] croaks = { "frog_croak_1", "frog_croak_2" };
                System.Func<bool> croaking = () => playing().Exists(name => System.Array.IndexOf(croaks, name) >= 0);

                // a croak every 3 to 6 s, one of the set's sounds
                Assert.True(PlaySession.WaitUntil(croaking, 7));
                // The sound comes from the set's members, not from a clip under the set's own
                // name.
                Assert.DoesNotContain("level/frogs", playing());
                // After 1.1 s the croak is over, and the next one is at least 3 s after it.
                PlaySession.Seconds(1.1f);
                Assert.False(croaking());
                Assert.True(PlaySession.WaitUntil(croaking, 6));

                // the third berry: the frogs are quiet
                gatherThreeBerries();
                PlaySession.Seconds(1.1f);
                // 8 s is longer than the 6 s bound, so a croak would have been heard if the frogs
                // still croaked.
                Assert.False(PlaySession.WaitUntil(croaking, 8));
                Assert.Empty(BootedGame.TakeErrors());
            }
            finally
            {
                StorySession.Leave();
            }
        }
    }
}
