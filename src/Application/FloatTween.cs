using ni.utils.str;

namespace Application
{
    /// <summary>
    /// Tweens a float from <c>from</c> to <c>to</c> over <c>duration</c> seconds along an easing curve
    /// (linear when none is given) and hands each value, boxed, to the value handler.
    /// It advances only while it is updated (by TweenManager.update or by a TweenSequence holding it).
    /// The last ctor flag selects gameplay time: scaled game time that stops on pause, and the tween is
    /// dropped by TweenManager.destroyGameplayTweens; otherwise real time. IsCompleted() reports that flag.
    /// ITween names as used by the callers: IsRunning() = has finished; Start(suppress) = jump to the end
    /// (last value, then the completion callback unless suppressed); destroy() = stop where it is, silently.
    /// ContinueWith(true) makes it loop forever.
    /// </summary>
    public class FloatTween : ITween
    {
        private float duration;
        private readonly float from;
        private readonly float to;
        private readonly EasingFunction easing;
        private readonly TweenValueHandler handler;
        private readonly bool gameplayTime;
        private float elapsed;
        private float overshoot;
        private bool finished;
        private bool loop;
        private TweenCallback onCompleted;
        private Str label;

        public FloatTween(float duration, float from, float to, EasingFunction easing, TweenValueHandler handler, bool gameplayTime = false)
        {
            this.duration = duration;
            this.from = from;
            this.to = to;
            this.easing = easing;
            this.handler = handler;
            this.gameplayTime = gameplayTime;
        }

        /// <summary>
        /// An empty tween: no value, zero length; it ends (and calls its completion callback) on its first update.
        /// </summary>
        public static FloatTween c()
        {
            return new FloatTween(0f, 0f, 0f, null, null, false);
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
            elapsed += GameTime.GetDeltaTime(gameplayTime);
            if (elapsed < duration)
            {
                applyValue(valueAt(elapsed));
                return;
            }
            if (loop && duration > 0f)
            {
                elapsed %= duration;
                applyValue(valueAt(elapsed));
                return;
            }
            overshoot = elapsed - duration;
            elapsed = duration;
            complete(suppressCompletedDelegate);
        }

        public void Start(bool suppressCompletedDelegate = false)
        {
            if (finished)
            {
                return;
            }
            overshoot = 0f;
            elapsed = duration;
            complete(suppressCompletedDelegate);
        }

        public void destroy(bool suppressCompletedDelegate = false)
        {
            finished = true;
        }

        public ITween Append(float duration, object value, EasingFunction easing = null, TweenValueHandler handler = null)
        {
            return new FloatTween(duration, to, (float)value, easing ?? this.easing, handler ?? this.handler, gameplayTime);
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
            loop = value;
            return this;
        }

        private float valueAt(float time)
        {
            if (easing == null)
            {
                return Easing.Linear(time, from, to - from, duration);
            }
            return easing(time, from, to - from, duration);
        }

        private void applyValue(float value)
        {
            if (handler != null)
            {
                handler(value);
            }
        }

        private void complete(bool suppressCompletedDelegate)
        {
            finished = true;
            applyValue(to);
            if (!suppressCompletedDelegate && onCompleted != null)
            {
                onCompleted();
            }
        }
    }
}
