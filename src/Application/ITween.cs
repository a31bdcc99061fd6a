/*
 * Declares the tween contract: a seven-state TweenState, a completion callback, a value handler
 * and an easing delegate. ITween exposes start, update, restart and destroy. Append and
 * ContinueWith return an ITween, so further segments can be chained on the result.
 */
namespace Application {
    public enum TweenState {
        Idle,
        Waiting,
        Starting,
        Running,
        Paused,
        Finishing,
        Finished
    }

    public delegate void TweenCallback();

    public interface ITween {
        ni.utils.str.Str GetValue();

        void SetLabel(ni.utils.str.Str label);

        void Restart();

        bool IsRunning();

        float GetOvershoot();

        void update(
          bool suppressCompletedDelegate = false);

        void Start(
          bool force = false);

        void destroy(
          bool suppressCompletedDelegate = false);

        ITween Append(
          float duration,
          object value,
          EasingFunction easing = null,
          TweenValueHandler handler = null);

        void SetOnCompleted(TweenCallback callback);

        void SetDuration(
          float duration);

        bool IsCompleted();

        ITween ContinueWith(
          bool value);
    }

    public delegate void TweenValueHandler(
      object value);

    /// <summary>
    /// Takes time, start, change and duration and returns one float. Append accepts null here, and
    /// the implementation decides what that means.
    /// </summary>
    public delegate float EasingFunction(
      float time,
      float start,
      float change,
      float duration);
}
