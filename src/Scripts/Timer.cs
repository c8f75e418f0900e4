/*
 * Counts down a number of seconds against Time.time; the time remaining stops at zero and never
 * goes negative.
 */
using UnityEngine;

public class Timer
{
    private float endTime;

    public Timer(float seconds)
    {
        endTime = Time.time + seconds;
    }

    public float GetTimeRemaining() => System.Math.Max(0, endTime - Time.time);
}
