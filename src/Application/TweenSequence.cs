using System.Collections.Generic;
using ni.utils.str;

namespace Application
{
    /// <summary>
    /// Plays its tweens one after another: each update advances the current step, and when that step has
    /// finished the next one starts on the following update. After the last step the sequence finishes
    /// (completion callback) or, after ContinueWith(true), restarts all steps and plays again forever.
    /// Start(suppress) jumps every remaining step to its end in order, then the sequence itself.
    /// The ctor flag is the gameplay-time flag (see FloatTween); each step keeps its own clock.
    /// </summary>
    public class TweenSequence : ITween
    {
        private readonly List<ITween> tweens = new List<ITween>();
        private readonly bool gameplayTime;
        private int current;
        private bool finished;
        private bool loop;
        private TweenCallback onCompleted;
        private Str label;

        public TweenSequence(bool gameplayTime)
        {
            this.gameplayTime = gameplayTime;
        }

        public TweenSequence(ITween tween, bool gameplayTime = false)
        {
            this.gameplayTime = gameplayTime;
            Add(tween);
        }

        public TweenSequence(ITween[] tweens, bool gameplayTime = false)
        {
            this.gameplayTime = gameplayTime;
            if (tweens != null)
            {
                for (int i = 0; i < tweens.Length; i++)
                {
                    Add(tweens[i]);
                }
            }
        }

        public void Add(ITween tween)
        {
            if (tween != null)
            {
                tweens.Add(tween);
            }
        }

        public void addTween(ITween tween)
        {
            Add(tween);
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
            for (int i = 0; i < tweens.Count; i++)
            {
                tweens[i].Restart();
            }
            current = 0;
            finished = false;
        }

        public bool IsRunning()
        {
            return finished;
        }

        public float GetOvershoot()
        {
            return tweens.Count > 0 ? tweens[tweens.Count - 1].GetOvershoot() : 0f;
        }

        public void update(bool suppressCompletedDelegate = false)
        {
            if (finished)
            {
                return;
            }
            if (current < tweens.Count)
            {
                ITween tween = tweens[current];
                tween.update(suppressCompletedDelegate);
                if (!tween.IsRunning())
                {
                    return;
                }
                current++;
            }
            if (current < tweens.Count)
            {
                return;
            }
            if (loop)
            {
                Restart();
                return;
            }
            complete(suppressCompletedDelegate);
        }

        public void Start(bool suppressCompletedDelegate = false)
        {
            if (finished)
            {
                return;
            }
            for (; current < tweens.Count; current++)
            {
                tweens[current].Start(suppressCompletedDelegate);
            }
            complete(suppressCompletedDelegate);
        }

        public void destroy(bool suppressCompletedDelegate = false)
        {
            for (int i = 0; i < tweens.Count; i++)
            {
                tweens[i].destroy(suppressCompletedDelegate);
            }
            finished = true;
        }

        /// <summary>
        /// Adds a step continuing the last one (see ITween.Append of that step) and returns the sequence.
        /// </summary>
        public ITween Append(float duration, object value, EasingFunction easing = null, TweenValueHandler handler = null)
        {
            if (tweens.Count > 0)
            {
                Add(tweens[tweens.Count - 1].Append(duration, value, easing, handler));
            }
            return this;
        }

        public void SetOnCompleted(TweenCallback callback)
        {
            onCompleted = callback;
        }

        /// <summary>
        /// A sequence lasts as long as its steps; its own duration cannot be set.
        /// </summary>
        public void SetDuration(float duration)
        {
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

        private void complete(bool suppressCompletedDelegate)
        {
            finished = true;
            if (!suppressCompletedDelegate && onCompleted != null)
            {
                onCompleted();
            }
        }
    }
}
