/*
 * Waits a set time on the GameTime clock chosen by gameplayTime, then hands its stored float to a
 * value handler and fires an optional completion callback. Each update adds the frame delta to
 * elapsed; once elapsed reaches duration, the excess is kept as overshoot and complete runs,
 * guarded by finished so it runs once until Restart clears it. Start skips straight to completion,
 * and Append builds a new delay on the same clock.
 */
using ni.utils.str;

namespace Application
{
    /// <summary>
    /// A pause that ends in a value: it waits <c>timeToWait</c> seconds, then hands <c>value</c> (boxed) to the
    /// value handler and calls its completion callback. Made by Delay.Append. The interval and the easing of
    /// the Append signature have no use in a pause and are ignored. Clock flag as in FloatTween.
    /// </summary>
    public class DelayTween : ITween
    {
        /// <summary>
        /// Not readonly, so SetDuration can change it while running; update compares against
        /// whatever value is current on each frame.
        /// </summary>
        private float duration;
        private readonly float value;
        private readonly TweenValueHandler handler;
        private readonly bool gameplayTime;
        private float elapsed;
        private float overshoot;
        private bool finished;
        private TweenCallback onCompleted;
        private Str label;

        public DelayTween(float timeToWait, float interval, float value, EasingFunction easing, TweenValueHandler handler, bool gameplayTime)
        {
            duration = timeToWait;
            this.value = value;
            this.handler = handler;
            this.gameplayTime = gameplayTime;
        }

        public Str GetValue()
        {
            return label;
        }

        public void SetLabel(Str label)
        {
            this.label = label;
        }

        public void Restart()
        {
            elapsed = 0f;
            overshoot = 0f;
            finished = false;
        }

        public bool IsRunning()
        {
            return finished;
        }

        public float GetOvershoot()
        {
            return overshoot;
        }

        public void update(bool suppressCompletedDelegate = false)
        {
            if (finished)
            {
                return;
            }
            // The stored flag picks which GameTime clock supplies the delta, so two delays with
            // different flags can advance at different rates.
            elapsed += GameTime.GetDeltaTime(gameplayTime);
            if (elapsed >= duration)
            {
                // For example, duration 1.0, elapsed 0.9 and a delta of 0.25 give elapsed 1.15,
                // overshoot 0.15, and elapsed is then clamped to 1.0.
                overshoot = elapsed - duration;
                elapsed = duration;
                complete(suppressCompletedDelegate);
            }
        }

        public void Start(bool suppressCompletedDelegate = false)
        {
            if (!finished)
            {
                // Jumps to the end without touching overshoot, so overshoot keeps its last value,
                // which is 0 after construction or Restart.
                elapsed = duration;
                complete(suppressCompletedDelegate);
            }
        }

        public void destroy(bool suppressCompletedDelegate = false)
        {
            finished = true;
        }

        public ITween Append(float duration, object value, EasingFunction easing = null, TweenValueHandler handler = null)
        {
            // value must be a boxed float, since unboxing any other type, such as a boxed int,
            // throws InvalidCastException. A null handler inherits this tween's handler, and the
            // returned tween keeps no reference to this one.
            return new DelayTween(duration, 0f, (float)value, easing, handler ?? this.handler, gameplayTime);
        }

        public void SetOnCompleted(TweenCallback callback)
        {
            onCompleted = callback;
        }

        public void SetDuration(float duration)
        {
            this.duration = duration;
        }

        public bool IsCompleted()
        {
            return gameplayTime;
        }

        public ITween ContinueWith(bool value)
        {
            throw new System.InvalidOperationException("A looping delay never ends");
        }

        private void complete(bool suppressCompletedDelegate)
        {
            // Set before calling out, so a handler or callback that calls update or Start again
            // finds the tween finished and cannot complete it a second time.
            finished = true;
            if (handler != null)
            {
                handler(value);
            }
            // Suppressing the callback still lets the handler receive the value above.
            if (!suppressCompletedDelegate && onCompleted != null)
            {
                onCompleted();
            }
        }
    }
}
