using System;
using System.Collections.Generic;

namespace LorsaLio.LocalSound.ViewModels;

/// <summary>
/// A month calendar showing the days of the shown month, with the adjacent months'
/// days that fill its weeks.
/// </summary>
public class DateCalendarViewModel
{
    // The shown month's first day
    public DateTime Month { get; set; }

    // Today's date
    public DateTime Today { get; set; }

    // The week's seven days in their order
    public IReadOnlyList<DayOfWeek> Weekdays { get; set; }

    // The calendar's days
    public IReadOnlyList<DateCalendarDay> Days { get; set; }
}

/// <summary>
/// One of a date calendar's days.
/// </summary>
public class DateCalendarDay
{
    /// <summary>
    /// Days holds whole weeks, so it includes adjacent months' days. With Monday first, a month
    /// starting on Wednesday opens with two days of the previous month.
    /// </summary>
    public DateTime Date { get; set; }

    // Not in the shown month
    public bool IsOtherMonth { get; set; }

    /// <summary>
    /// IsToday matches the calendar's Today, not the system clock.
    /// </summary>
    public bool IsToday { get; set; }

    public bool IsSelected { get; set; }

    /// <summary>
    /// Whether the day is the active one.
    /// </summary>
    public bool IsActive { get; set; }
}

/// <summary>
/// One labelled date field of a date filter: a text input with a calendar.
/// </summary>
public class DateFieldViewModel
{
    /// <summary>
    /// The field's form name.
    /// </summary>
    public string Name { get; set; }

    public string InputId { get; set; }

    // The typed value
    public string Value { get; set; }

    /// <summary>
    /// Whether the field is required.
    /// </summary>
    public bool Required { get; set; }

    /// <summary>
    /// Whether the field's input error message is shown.
    /// </summary>
    public bool Invalid { get; set; }
}
