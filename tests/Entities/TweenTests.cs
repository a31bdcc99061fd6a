/*
 * Tests tweens driven by Application.TweenManager through GameFrame. FloatTween moves a value over
 * its duration, Start and destroy cut a tween short, gameplay tweens hold while game time is
 * paused, TweenSequence runs its steps in turn or loops, and an entity keeps one tween per key.
 * Each tween is built by logged, so every value it sets and its completion land in one list of
 * strings that the tests compare. Tests call GameFrame.SyncToQuarterSecond before adding tweens
 * and then run frames in 0.25 s steps.
 */
using System.Collections.Generic;
using System.Globalization;
using Application;
using EditorEvents;
using ni.utils;
using ni.utils.str;
using Xunit;

namespace Tests.Entities
{
    // ITween names as the game uses them: IsRunning() = has finished, Start(suppress) = jump to the end.
    public class TweenTests
    {
        /// <summary>
        /// Builds a FloatTween from from to to over duration seconds. Each value is logged as
        /// name=value, rounded to two decimals in the invariant culture so 2.5 never prints as 2,5,
        /// and completion logs "name done". gameplayTime is passed through to the tween.
        /// </summary>
        private static FloatTween logged(string name, float duration, float from, float to, List<string> log, bool gameplayTime = false)
        {
            var tween = new FloatTween(duration, from, to, null, value => log.Add(name + "=" + ((float)value).ToString("0.##", CultureInfo.InvariantCulture)), gameplayTime);
            tween.SetOnCompleted(() => log.Add(name + " done"));
            return tween;
        }

        [Fact]
        public void FloatTweenMovesItsValueToTheTargetOverItsDurationAndCompletes()
        {
            var log = new List<string>();
            FloatTween tween = logged("x", 1f, 0f, 10f, log);
            GameFrame.SyncToQuarterSecond();
            Application.TweenManager.Add(tween);

            // Three quarter-second runs of a one-second 0-to-10 tween log 2.5, 5 and 7.5.
            for (int i = 0; i < 3; i++)
            {
                GameFrame.Run(0.25f);
            }
            Assert.Equal(new List<string> { "x=2.5", "x=5", "x=7.5" }, log);
            Assert.False(tween.IsRunning());
            Assert.True(Application.TweenManager.B(tween));

            // The fourth run reaches 10 and completes; the log shows the fifth adds nothing.
            GameFrame.Run(0.25f);
            GameFrame.Run(0.25f);

            Assert.Equal(new List<string> { "x=2.5", "x=5", "x=7.5", "x=10", "x done" }, log);
            Assert.True(tween.IsRunning());
            Assert.False(Application.TweenManager.B(tween));
        }

        [Fact]
        public void StartJumpsToTheEndAndDestroyStopsWhereItIs()
        {
            var log = new List<string>();
            FloatTween silent = logged("silent", 1f, 0f, 10f, log);
            FloatTween told = logged("told", 1f, 0f, 10f, log);
            FloatTween stopped = logged("stopped", 1f, 0f, 10f, log);
            GameFrame.SyncToQuarterSecond();
            Application.TweenManager.Add(silent);
            Application.TweenManager.Add(told);
            Application.TweenManager.Add(stopped);
            // Half way, each at 5, before the log is cleared.
            GameFrame.Run(0.5f);
            log.Clear();

            // Start(true) sets 10 with no completion, and Start(false) sets 10 and completes, its
            // second call adding nothing. destroy(false) logs no further value.
            silent.Start(true);
            told.Start(false);
            told.Start(false);
            stopped.destroy(false);
            GameFrame.Run(0.25f);

            Assert.Equal(new List<string> { "silent=10", "told=10", "told done" }, log);
            Assert.True(silent.IsRunning());
            // Counts as finished although it stopped at 5, not 10.
            Assert.True(stopped.IsRunning());
            Assert.False(Application.TweenManager.B(stopped));
        }

        [Fact]
        public void GameplayTweensHoldWhilePausedAndGoWithTheLevel()
        {
            var log = new List<string>();
            FloatTween gameplay = logged("gameplay", 1f, 0f, 10f, log, true);
            FloatTween ui = logged("ui", 1f, 0f, 10f, log);
            GameFrame.SyncToQuarterSecond();
            Application.TweenManager.Add(gameplay);
            Application.TweenManager.Add(ui);
            try
            {
                // The tutorial pause holds the gameplay tween at 0 while the ui tween reaches 5 in
                // half a second.
                GameTime.SetPausedByTutorial(true);
                GameFrame.Run(0.5f);
            }
            finally
            {
                // In finally so a failing run does not leave game time paused for later tests.
                GameTime.SetPausedByTutorial(false);
            }
            Assert.Equal(new List<string> { "gameplay=0", "ui=5" }, log);

            GameFrame.Run(0.25f);
            // Unpaused, the gameplay tween goes on from 0: 2.5 after a quarter second.
            Assert.Equal("gameplay=2.5", log[2]);

            log.Clear();
            // The gameplay tween is removed with no final value or completion, while the ui tween
            // goes on to 10 and completes.
            Application.TweenManager.destroyGameplayTweens();
            GameFrame.Run(0.25f);

            Assert.Equal(new List<string> { "ui=10", "ui done" }, log);
            Assert.False(Application.TweenManager.B(gameplay));
        }

        [Fact]
        public void SequenceRunsItsTweensOneAfterTheOther()
        {
            var log = new List<string>();
            var sequence = new TweenSequence(new ITween[] { logged("a", 0.5f, 0f, 1f, log), logged("b", 0.5f, 5f, 6f, log) });
            sequence.SetOnCompleted(() => log.Add("sequence done"));
            GameFrame.SyncToQuarterSecond();
            Application.TweenManager.Add(sequence);

            // Quarter-second runs until the sequence finishes, at most ten.
            for (int i = 0; i < 10 && !sequence.IsRunning(); i++)
            {
                GameFrame.Run(0.25f);
            }

            Assert.True(sequence.IsRunning());
            int aDone = log.IndexOf("a done");
            Assert.Equal("a=1", log[aDone - 1]);
            // Nothing of b before a completes, and after that only b's entries or the sequence's
            // own completion.
            Assert.DoesNotContain(log.GetRange(0, aDone), entry => entry.StartsWith("b"));
            Assert.All(log.GetRange(aDone + 1, log.Count - aDone - 1), entry => Assert.True(entry.StartsWith("b") || entry == "sequence done", entry));
            Assert.Contains("a=0.5", log);
            Assert.Contains("b=5.5", log);
            Assert.Equal(new List<string> { "b=6", "b done", "sequence done" }, log.GetRange(log.Count - 3, 3));
            Assert.False(Application.TweenManager.B(sequence));

            // Start jumps every remaining step to its end, in order, then the sequence itself.
            log.Clear();
            var jumped = new TweenSequence(new ITween[] { logged("a", 0.5f, 0f, 1f, log), logged("b", 0.5f, 5f, 6f, log) });
            jumped.SetOnCompleted(() => log.Add("sequence done"));
            Application.TweenManager.Add(jumped);
            // A quarter second in, a is at 0.5 and b has not begun.
            GameFrame.Run(0.25f);
            jumped.Start(false);

            Assert.Equal(new List<string> { "a=0.5", "a=1", "a done", "b=6", "b done", "sequence done" }, log);
        }

        [Fact]
        public void LoopingSequenceStartsOverAndNeverFinishes()
        {
            var log = new List<string>();
            // Wrapped by ContinueWith(true); the test expects the sequence to start over after in
            // and never complete.
            ITween blink = new TweenSequence(new ITween[] { logged("out", 0.5f, 1f, 0f, log), logged("in", 0.5f, 0f, 1f, log) }).ContinueWith(true);
            blink.SetOnCompleted(() => log.Add("blink done"));
            GameFrame.SyncToQuarterSecond();
            Application.TweenManager.Add(blink);
            try
            {
                // Twelve quarter seconds make 3 s, and a round takes 1 s, so at least two rounds
                // should finish.
                for (int i = 0; i < 12; i++)
                {
                    GameFrame.Run(0.25f);
                }

                int firstRound = log.IndexOf("in done");
                // After the first round, out starts again: a quarter second into 1 toward 0 gives
                // 0.5.
                Assert.Equal("out=0.5", log[firstRound + 1]);
                Assert.True(log.FindAll(entry => entry == "in done").Count >= 2);
                Assert.DoesNotContain("blink done", log);
                Assert.True(Application.TweenManager.B(blink));
            }
            finally
            {
                // It never finishes on its own, so it is removed here.
                Application.TweenManager.Remove(blink);
            }
        }

        [Fact]
        public void EntityKeepsOneTweenPerKeyAndFinishesTheOneItReplaces()
        {
            var log = new List<string>();
            GameEntity entity = EntityUtils.createEntityWithCommonComponents();
            Game2.Tweener.registerEntity(entity);
            try
            {
                FloatTween first = logged("first", 1f, 0f, 10f, log);
                FloatTween second = logged("second", 1f, 0f, 10f, log);
                FloatTween fade = logged("fade", 1f, 0f, 10f, log);
                EntityUtils.addTweenToTweenComponent(entity, Str.create("move"), first);
                EntityUtils.addTweenToTweenComponent(entity, Str.create("fade"), fade);
                // Replacing first under move sets first to its end, 10, and completes it; fade,
                // under another key, is untouched.
                EntityUtils.addTweenToTweenComponent(entity, Str.create("move"), second);

                Assert.Equal(new List<string> { "first=10", "first done" }, log);
                Assert.Same(second, EntityUtils.getTweenFromTweenComponent(entity, Str.create("move")));
                Assert.Same(fade, EntityUtils.getTweenFromTweenComponent(entity, Str.create("fade")));

                log.Clear();
                // Destroying the key's tween also finishes it at 10 with its completion, and
                // clears only that key.
                EntityUtils.destroyTweenFromTweenComponent(entity, Str.create("move"));

                Assert.Equal(new List<string> { "second=10", "second done" }, log);
                Assert.True(second.IsRunning());
                Assert.Null(EntityUtils.getTweenFromTweenComponent(entity, Str.create("move")));
                Assert.Same(fade, EntityUtils.getTweenFromTweenComponent(entity, Str.create("fade")));
            }
            finally
            {
                Game2.Tweener.destroyEntity(entity);
            }
        }
    }
}
