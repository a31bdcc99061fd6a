/*
 * Keeps a process-wide game clock on two tracks. Real time moves to each absolute timestamp passed
 * to AdvanceTime. Scaled time grows by the raw step times timeScale, but only while no pause flag
 * is set. IsPaused combines seven independent pause flags, and each setter logs the old and new
 * value but raises PauseChangedEvent only when its flag actually changes. ResetTime should seed
 * the clock before the first AdvanceTime, because each step is measured against the previous
 * realTime. The epoch helpers read the system UTC clock and share no state with the rest.
 */
using System;
using App.Events;

namespace Application

{

public static class GameTime
{
    /// <summary>
    /// Length of the last step passed to AdvanceTime, recorded even while paused.
    /// </summary>
    private static float rawDeltaTime;

    private static float scaledDeltaTime;

    private static float realTime;

    private static float scaledTime;

    private static bool pausedByApplicationPause;

    private static bool pausedByApplicationFocus;

    private static bool pausedByTutorial;

    private static bool pausedBySystemTopWindow;

    private static bool pausedByLevelLogic;

    private static bool pausedByPauseWindow;

    private static bool pausedByCheatManager;

    /// <summary>
    /// Multiplier applied only to scaled time; real time and rawDeltaTime ignore it.
    /// </summary>
    private static float timeScale = 1f;

    private static readonly DateTime SYSTEM_TIME_START_UTC = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static float RawDeltaTime()
    {
        return rawDeltaTime;
    }

    public static float RealTime()
    {
        return realTime;
    }

    /// <summary>
    /// Checks the pause flags again at read time, so a pause set after the last AdvanceTime already
    /// yields 0 here instead of the stored step.
    /// </summary>
    public static float ScaledDeltaTime()
    {
        if (IsPaused())
        {
            return 0f;
        }

        return scaledDeltaTime;
    }

    /// <summary>
    /// Sets both clocks to the same value and leaves the deltas alone, so after ResetTime(5) both
    /// RealTime and ScaledTime read 5.
    /// </summary>
    public static void ResetTime(float time)
    {
        realTime = (scaledTime = time);
    }

    /// <summary>
    /// Takes an absolute time, not a step. With realTime 10, time 10.5 and timeScale 2,
    /// rawDeltaTime becomes 0.5, realTime becomes 10.5, scaledDeltaTime becomes 1 and scaledTime
    /// grows by 1. A time earlier than realTime gives a negative step.
    /// </summary>
    public static void AdvanceTime(float time)
    {
        var num = rawDeltaTime = time - realTime;
        realTime = num + realTime;
        if (!IsPaused())
        {
            var num2 = scaledDeltaTime = num * timeScale;
            scaledTime = num2 + scaledTime;
        }
        else
        {
            // While paused, scaled time stands still and the stored scaled step is zeroed, but
            // realTime has already moved on.
            scaledDeltaTime = 0f;
        }
    }

    public static float GetTimeScale()
    {
        return timeScale;
    }

    public static void SetTimeScale(float scale)
    {
        timeScale = scale;
    }

    public static float ScaledTime()
    {
        return scaledTime;
    }

    public static double SecondsSinceEpoch()
    {
        return (DateTime.UtcNow - SYSTEM_TIME_START_UTC).TotalSeconds;
    }

    public static double MillisecondsSinceEpoch()
    {
        return (DateTime.UtcNow - SYSTEM_TIME_START_UTC).TotalMilliseconds;
    }

    public static bool PausedByApplicationPause()
    {
        return pausedByApplicationPause;
    }

    public static bool PausedByApplicationFocus()
    {
        return pausedByApplicationFocus;
    }

    public static bool PausedByTutorial()
    {
        return pausedByTutorial;
    }

    public static bool PausedBySystemTopWindow()
    {
        return pausedBySystemTopWindow;
    }

    public static bool PausedByLevelLogic()
    {
        return pausedByLevelLogic;
    }

    public static bool PausedByPauseWindow()
    {
        return pausedByPauseWindow;
    }

    public static bool PausedByCheatManager()
    {
        return pausedByCheatManager;
    }

    /// <summary>
    /// Logs every call, even one that repeats the current value, but raises PauseChangedEvent only
    /// on an actual change; the other six setters follow the same pattern for their own flags.
    /// </summary>
    public static void SetPausedByApplicationPause(bool value)
    {
        Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "setPauseByApplicationPause, old value = " + pausedByApplicationPause + ", new value = " + value);
        if (pausedByApplicationPause != value)
        {
            pausedByApplicationPause = value;
            PauseChangedEvent.Raise();
        }
    }

    public static void SetPausedByApplicationFocus(bool value)
    {
        Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "setPauseByApplicationFocus, old value = " + pausedByApplicationFocus + ", new value = " + value);
        if (pausedByApplicationFocus != value)
        {
            pausedByApplicationFocus = value;
            PauseChangedEvent.Raise();
        }
    }

    public static void SetPausedByTutorial(bool value)
    {
        Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "setPauseByTutorial, old value = " + pausedByTutorial + ", new value = " + value);
        if (pausedByTutorial != value)
        {
            pausedByTutorial = value;
            PauseChangedEvent.Raise();
        }
    }

    public static void SetPausedBySystemTopWindow(bool value)
    {
        Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "setPauseBySystemTopWindow, old value = " + pausedBySystemTopWindow + ", new value = " + value);
        if (pausedBySystemTopWindow != value)
        {
            pausedBySystemTopWindow = value;
            PauseChangedEvent.Raise();
        }
    }

    public static void SetPausedByLevelLogic(bool value)
    {
        Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "setPauseByLevelLogic, old value = " + pausedByLevelLogic + ", new value = " + value);
        if (pausedByLevelLogic != value)
        {
            pausedByLevelLogic = value;
            PauseChangedEvent.Raise();
        }
    }

    public static void SetPausedByPauseWindow(bool value)
    {
        Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "setPauseByPauseWindow, old value = " + pausedByPauseWindow + ", new value = " + value);
        if (pausedByPauseWindow != value)
        {
            pausedByPauseWindow = value;
            PauseChangedEvent.Raise();
        }
    }

    public static void SetPausedByCheatManager(bool value)
    {
        Game2.GetCoreLogger(LogCategories.Player)?.A("blue", "setPauseByCheatManager, old value = " + pausedByCheatManager + ", new value = " + value);
        if (pausedByCheatManager != value)
        {
            pausedByCheatManager = value;
            PauseChangedEvent.Raise();
        }
    }

    /// <summary>
    /// True when any of the seven flags is set; when the first six are clear, the result is just
    /// the cheat-manager flag.
    /// </summary>
    public static bool IsPaused()
    {
        if (!pausedByApplicationPause && !pausedByApplicationFocus && !pausedByTutorial && !pausedBySystemTopWindow && !pausedByLevelLogic && !pausedByPauseWindow)
        {
            return pausedByCheatManager;
        }

        return true;
    }

    /// <summary>
    /// The scaled branch goes through ScaledDeltaTime, so it reads 0 while paused, whereas the raw
    /// step keeps its measured value.
    /// </summary>
    public static float GetDeltaTime(bool scaled)
    {
        if (!scaled)
        {
            return RawDeltaTime();
        }

        return ScaledDeltaTime();
    }

    public static float GetTime(bool scaled)
    {
        if (!scaled)
        {
            return RealTime();
        }

        return ScaledTime();
    }
}
}
