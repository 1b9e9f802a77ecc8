using System;

public static class CommonTools
{
    public static int ComputePageCount(int total, int perPage)
    {
        return (total + perPage - 1) / perPage;
    }

    /// <summary>
    /// A duration as "1d 02:03" with showDay, else "26:03" in whole hours; showSecond adds ":04".
    /// </summary>
    public static string TimeToFormat2(long ms, bool showDay, bool showSecond)
    {
        TimeSpan span = TimeSpan.FromMilliseconds(ms);
        string text = showDay ? string.Format("{0}d {1:00}:{2:00}", span.Days, span.Hours, span.Minutes)
            : string.Format("{0:00}:{1:00}", (int)span.TotalHours, span.Minutes);
        return showSecond ? string.Format("{0}:{1:00}", text, span.Seconds) : text;
    }
}
