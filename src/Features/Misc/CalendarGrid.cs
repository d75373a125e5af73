namespace LorsaLio.LocalSound.Features.Misc;

/// <summary>
/// The month grid of the date filter's calendar.
/// </summary>
public static class CalendarGrid
{
    public static DateTime Start(DateTime month) => throw new NotImplementedException("[start]");

    public static IReadOnlyList<DayOfWeek> Weekdays() => throw new NotImplementedException("[start]");

    public static string WeekdayKey(DayOfWeek weekday) => throw new NotImplementedException("[start]");
}
