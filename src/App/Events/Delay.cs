/*
 * Delay measures time against a fixed duration. Each update call adds the time passed since the
 * previous call to elapsed, and CheckCompleted ends the delay once elapsed reaches duration.
 * Ending clamps elapsed to duration, keeps the excess in overshoot, sets completed and calls
 * onCompleted unless the caller suppresses it. Start skips to the end at once, Restart rewinds for
 * reuse, and destroy only marks the delay completed.
 */
namespace App.Events
{
    using Game;
    using UnityEngine;
    using Application;
    using ni.utils.str;

    public class Delay : ITween
    {
        private float elapsed;
        private float duration;
        private readonly float interval;
        /// <summary>
        /// Amount by which the last step went past duration; it stays zero until completion.
        /// </summary>
        private float overshoot;
        private bool completed;
        private readonly bool useUnscaledTime;
        private readonly TweenValueHandler onComplete;
        private TweenCallback onCompleted;
        private Str label;
        /// <summary>
        /// Timestamp read on the previous update, used to measure the next step.
        /// </summary>
        private float lastTime;

        public Delay(float delayInSeconds, float interval = 0.0f, EasingFunction chainedSequence = null, TweenValueHandler onComplete = null, bool useUnscaledTime = false)
        {
            this.interval = interval;
            duration = delayInSeconds;
            this.onComplete = onComplete;
            this.useUnscaledTime = useUnscaledTime;
        }

        public Str GetValue()
        {
            return label;
        }

        public void SetLabel(Str name_m)
        {
            label = name_m;
        }

        public bool IsCompleted()
        {
            return useUnscaledTime;
        }

        public void SetOnCompleted(TweenCallback onCompleted_m)
        {
            onCompleted = onCompleted_m;
        }

        public void SetDuration(float delayInSeconds_m)
        {
            duration = delayInSeconds_m;
        }

        public ITween ContinueWith(bool fireImmediately)
        {
            // Always throws, so a Delay cannot be chained through ContinueWith.
            throw new ValidationException("It leads to endless loop of delay");
        }

        public void Restart()
        {
            // Clearing elapsed makes the next update reseed lastTime, so time spent between
            // completion and restart is not counted.
            elapsed = 0;
            overshoot = 0;
            completed = false;
        }

        public ITween Append(float timeToWait, object chainedSequenceAsObj, EasingFunction chainedSequence = null, TweenValueHandler onComplete = null)
        {
            if (onComplete == null)
                onComplete = this.onComplete;
            return new DelayTween(timeToWait, interval, (float)chainedSequenceAsObj, chainedSequence, onComplete, false);
        }

        public bool IsRunning()
        {
            return completed;
        }

        public float GetOvershoot()
        {
            return overshoot;
        }

        public void Start(bool suppressCompletedDelegate = false)
        {
            if (!IsRunning())
            {
                // float.MaxValue guarantees elapsed >= duration, so CheckCompleted finishes at
                // once; overshoot then holds that very large excess.
                elapsed = float.MaxValue;
                CheckCompleted(suppressCompletedDelegate);
            }
        }

        public void update(bool suppressCompletedDelegate = false)
        {
            var isUnscaled = IsCompleted();
            var currentTime = isUnscaled ? GameTime.ScaledTime() : GameTime.RealTime();
            // On the first update after construction or Restart, elapsed is seeded with this
            // frame's delta and the current time is recorded instead of taking a difference.
            if (elapsed <= 0)
            {
                elapsed = GameTime.GetDeltaTime(isUnscaled);
                lastTime = currentTime;
            }
            else
            {
                // advance by the time passed since the last update
                var diff = currentTime - lastTime;
                lastTime = currentTime;
                elapsed += diff;
            }
            CheckCompleted(suppressCompletedDelegate);
        }

        private void CheckCompleted(bool suppressCompletedDelegate = false)
        {
            if (elapsed >= duration)
            {
                // For example, duration 2 and elapsed 2.3 give overshoot 0.3 and clamp elapsed to
                // 2.
                overshoot = elapsed - duration;
                elapsed = duration;
                completed = true;
                if (!suppressCompletedDelegate && onCompleted != null)
                    onCompleted();
            }
        }

        /// <summary>
        /// Marks completion without firing onCompleted or touching elapsed or overshoot;
        /// suppressCompletedDelegate is not read.
        /// </summary>
        public void destroy(bool suppressCompletedDelegate = false)
        {
            completed = true;
        }
    }
}
