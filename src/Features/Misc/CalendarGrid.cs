using System.Globalization;

namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// The month grid of the date filter's calendar: weeks start on the current culture's first day.
/// </summary>
public static class CalendarGrid
{
    /// <summary>
    /// The first day of the week holding the month's first day.
    /// </summary>
    public static DateTime Start(DateTime month)
    {
        DateTime first = new DateTime(month.Year, month.Month, 1);
        int back = ((int)first.DayOfWeek - (int)FirstDayOfWeek + 7) % 7;
        return first.AddDays(-back);
    }

    public static IReadOnlyList<DayOfWeek> Weekdays()
    {
        return Enumerable.Range(0, 7).Select(offset => (DayOfWeek)(((int)FirstDayOfWeek + offset) % 7)).ToList();
    }

    /// <summary>
    /// The language key of a weekday's short name, e.g. "calendar/weekday/monday".
    /// </summary>
    public static string WeekdayKey(DayOfWeek weekday)
    {
        return "calendar/weekday/" + weekday.ToString().ToLowerInvariant();
    }

    private static DayOfWeek FirstDayOfWeek => CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
}
