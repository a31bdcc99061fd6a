/*
 * Times code in real seconds from Unity's realtimeSinceStartup, so time scale does not affect it.
 * Start marks a point, Stop stores and returns the interval since then, and GetElapsed returns the
 * last stored interval.
 */
using UnityEngine;

namespace Game

{

public class PerfTimer
{
    private readonly string name;

    private float startTime;

    private float endTime;

    private float lastTimeEscape;

    public PerfTimer(string name)
    {
        this.name = name;
    }

    public void Start()
    {
        startTime = Time.realtimeSinceStartup;
    }

    public float GetElapsed()
    {
        return lastTimeEscape;
    }

    public float Stop()
    {
        endTime = Time.realtimeSinceStartup;
        lastTimeEscape = endTime - startTime;
        return lastTimeEscape;
    }

    /// <summary>
    /// Logs the interval under the timer name, then restarts from now, so consecutive laps measure
    /// separate segments.
    /// </summary>
    public float Lap(string label)
    {
        endTime = Time.realtimeSinceStartup;
        lastTimeEscape = endTime - startTime;
        Debug.Log((object)(name + " : " + label + " : " + lastTimeEscape));
        startTime = endTime;
        return lastTimeEscape;
    }
}
}
