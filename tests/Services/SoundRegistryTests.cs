using Application;
using UnityEngine;
using Xunit;

namespace Tests.Services
{
    public class SoundRegistryTests
    {
        [Fact]
        public void SoundPlaysUntilStoppedAndLimitCountsOnlyPlayingCopies()
        {
            // The registry is shared by every test, so each sound played here is stopped again.
            DataStore registry = Game2.GameRegistry;

            AudioSource rain = registry.playSound("rain", true);
            Assert.NotNull(rain);
            Assert.True(rain.isPlaying);
            Assert.True(rain.loop);

            // PlaySoundAction: a looped sound with a same-count limit
            Assert.Null(registry.PlaySound("rain", true, 1));
            // Stopping frees the place under the limit of 1, so the same sound plays again.
            registry.StopSound(rain);
            Assert.False(rain.isPlaying);
            AudioSource again = registry.PlaySound("rain", true, 1);
            Assert.NotNull(again);
            registry.StopSound(again);

            // a sound that does not loop ends with its clip and no longer counts against the limit
            AudioSource click = registry.PlaySound("Menu click", false, 1);
            AudioClip clip = click.clip;
            Assert.True(click.isPlaying);
            // Time is moved on 0.1 s past the clip's length, so the clip has surely ended.
            PlayerHost.Frame(DataStore.BlankClipSeconds + 0.1f);
            // (its source, freed, may already play what the running game asked for in that frame)
            Assert.False(click.isPlaying && click.clip == clip);
            AudioSource next = registry.PlaySound("Menu click", false, 1);
            Assert.NotNull(next);
            registry.StopSound(next);
        }

        [Fact]
        public void MutedSoundIsNotPlayed()
        {
            DataStore registry = Game2.GameRegistry;
            float volume = registry.getSound();
            try
            {
                registry.setSound(0f);
                // PlaySoundAction: null means the sound is muted
                Assert.Null(registry.PlaySound("rain", true, 0));
                Assert.Null(registry.playSound("Menu click", false));
            }
            finally
            {
                // The volume is set back in finally, since the registry outlives this test.
                registry.setSound(volume);
            }
        }
    }
}
