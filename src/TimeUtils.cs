/*
 * Logs wall-clock timings. A start call records the start time and logs it. Later calls log
 * seconds since the start and seconds since the previous call, then move the lap marker. While
 * startTime is still default, any call is treated as a start.
 */
using System;
using UnityEngine;

public static class TimeUtils
{
    public static DateTime startTime = default;
    public static DateTime endTime = DateTime.Now;
    static string logMes = "";
    static string lastEventName = "";
    static TimeSpan timeSpan;
    public static void LogTime(bool start, string eventName = "")
    {
        if (startTime == default)
        {
            start = true;
        }
        if (start)
        {
            lastEventName = eventName;
            startTime = DateTime.Now;
            endTime = DateTime.Now;
            logMes = $"[TIMER - {lastEventName.ToUpper()}] - {startTime.ToString("HH:mm:ss dd/MM/yyyy")}";
        }
        else
        {
            timeSpan = DateTime.Now - endTime;
            endTime = DateTime.Now;
            // An empty name keeps the previous label.
            if (!string.IsNullOrEmpty(eventName))
            {
                lastEventName = eventName;
            }
            logMes = $"[TIMER - {lastEventName.ToUpper()}] - {(endTime - startTime).TotalSeconds.ToString("0.000")} - {timeSpan.TotalSeconds.ToString("0.000")}s  - {endTime.ToString("HH:mm:ss dd/MM/yyyy")}";
        }
        Debug.Log(logMes);
    }
    /// <summary>
    /// Spans from the start to the last logged call, not to now.
    /// </summary>
    public static TimeSpan TimeSpan { get => endTime - startTime; }
}
