using System;

// Global namespace, as its callers name it (no own namespace is seen by all of them).
// Countdown texts for chest and offer timers.
public static class TimeSpanUtil
{
    public static TimeSpan AsTimeSpanFromSeconds(long seconds)
    {
        return TimeSpan.FromSeconds(Math.Max(0, seconds));
    }

    // The two largest units, e.g. "2d 5h", "1h 20m", "4m 10s", "9s".
    public static string GetLetterFormattedTime(TimeSpan timeSpan)
    {
        if (timeSpan.Days > 0)
        {
            return string.Format("{0}d {1}h", timeSpan.Days, timeSpan.Hours);
        }

        if (timeSpan.Hours > 0)
        {
            return string.Format("{0}h {1}m", timeSpan.Hours, timeSpan.Minutes);
        }

        if (timeSpan.Minutes > 0)
        {
            return string.Format("{0}m {1}s", timeSpan.Minutes, timeSpan.Seconds);
        }

        return string.Format("{0}s", timeSpan.Seconds);
    }

    // Hours (all of them), minutes and seconds, e.g. "03:00:00".
    public static string GetHourFormattedTime(TimeSpan timeSpan)
    {
        return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)timeSpan.TotalHours, timeSpan.Minutes, timeSpan.Seconds);
    }
}
