using System;
using System.Collections.Generic;

namespace Application
{
    /// <summary>
    /// The global tween runner (not the per-entity Behaviours.TweenManager component, which only stores
    /// tweens by name). BaseBootManager.Update calls update() once a frame, after Game2.Tick has advanced
    /// GameTime; each registered tween then advances on its own clock, and the finished ones
    /// (ITween.IsRunning() = has finished) are dropped. Adding does not restart a tween: callers Restart() first.
    /// The many names below are the callers' synonyms for adding and removing.
    /// </summary>
    public static class TweenManager
    {
        private static readonly List<ITween> tweens = new List<ITween>();
        private static readonly HashSet<ITween> registered = new HashSet<ITween>();
        private static readonly List<ITween> updating = new List<ITween>();

        public static void update()
        {
            updating.Clear();
            updating.AddRange(tweens);
            for (int i = 0; i < updating.Count; i++)
            {
                ITween tween = updating[i];
                if (!registered.Contains(tween))
                {
                    continue;
                }
                try
                {
                    tween.update(false);
                }
                catch (Exception ex)
                {
                    Remove(tween);
                    Game2.Errors.registerException(ex, "TweenManager.update");
                    continue;
                }
                if (tween.IsRunning())
                {
                    Remove(tween);
                }
            }
            updating.Clear();
        }

        /// <summary>
        /// Registers the tween to be updated every frame until it finishes; registering twice has no effect.
        /// </summary>
        public static ITween Add(ITween tween)
        {
            if (tween != null && registered.Add(tween))
            {
                tweens.Add(tween);
            }
            return tween;
        }

        /// <summary>
        /// Unregisters the tween where it is, without finishing it.
        /// </summary>
        public static void Remove(ITween tween)
        {
            if (tween != null && registered.Remove(tween))
            {
                tweens.Remove(tween);
            }
        }

        /// <summary>
        /// True while the tween is registered and has not finished.
        /// </summary>
        public static bool B(ITween tween)
        {
            return tween != null && registered.Contains(tween) && !tween.IsRunning();
        }

        /// <summary>
        /// Stops and unregisters every tween, silently.
        /// </summary>
        public static void destroyTweens()
        {
            ITween[] all = tweens.ToArray();
            tweens.Clear();
            registered.Clear();
            for (int i = 0; i < all.Length; i++)
            {
                all[i].destroy(true);
            }
        }

        /// <summary>
        /// Stops and unregisters, silently, the tweens that run on gameplay time (ITween.IsCompleted()),
        /// when a level goes away.
        /// </summary>
        public static void destroyGameplayTweens()
        {
            ITween[] all = tweens.ToArray();
            for (int i = 0; i < all.Length; i++)
            {
                if (all[i].IsCompleted())
                {
                    Remove(all[i]);
                    all[i].destroy(true);
                }
            }
        }

        public static ITween add(ITween tween)
        {
            return Add(tween);
        }

        public static ITween A(ITween tween)
        {
            return Add(tween);
        }

        public static ITween addTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween AddTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween addComponentTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween registerTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween Play(ITween tween)
        {
            return Add(tween);
        }

        public static ITween play(ITween tween)
        {
            return Add(tween);
        }

        public static ITween PlayTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween playTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween runTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween push(ITween tween)
        {
            return Add(tween);
        }

        public static ITween startTween(ITween tween)
        {
            return Add(tween);
        }

        public static ITween StartTween(ITween tween)
        {
            return Add(tween);
        }

        public static void remove(ITween tween)
        {
            Remove(tween);
        }

        public static void a(ITween tween)
        {
            Remove(tween);
        }

        public static void RemoveTween(ITween tween)
        {
            Remove(tween);
        }

        public static void removeTween(ITween tween)
        {
            Remove(tween);
        }

        public static void removeComponentTween(ITween tween)
        {
            Remove(tween);
        }

        public static void Stop(ITween tween)
        {
            Remove(tween);
        }

        public static void stopTween(ITween tween)
        {
            Remove(tween);
        }

        public static void StopTween(ITween tween)
        {
            Remove(tween);
        }

        public static void CancelTween(ITween tween)
        {
            Remove(tween);
        }

        public static void kill(ITween tween)
        {
            Remove(tween);
        }

        /// <summary>
        /// Runs the tween that has just replaced a named one on its entity (LevelObject's lightning: the rain's tween
        /// component has ended the earlier camera flash stored under the same name; this new flash plays).
        /// </summary>
        public static void killTween(ITween tween)
        {
            Add(tween);
        }
    }
}
