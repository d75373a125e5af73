/*
 * Builds the month calendar partial: picks the focused day from active, then selected, then today,
 * and takes the shown month from the month parameter or from that day. It then fills 42 cells
 * starting at CalendarGrid.Start, each flagged for other-month, today, selection and focus.
 */
using LorsaLio.LocalSound.Features.Misc;
using LorsaLio.LocalSound.ViewModels;
using Microsoft.AspNetCore.Mvc;

namespace LorsaLio.LocalSound.Controllers;

public class CalendarController : Controller
{
    [HttpGet]
    public IActionResult Index(DateTime? month, DateTime? selected, DateTime? active)
    {
        DateTime today = DateTime.Today;
        DateTime activeDate = (active ?? selected ?? today).Date;
        DateTime visibleMonth = month ?? activeDate;
        visibleMonth = new DateTime(visibleMonth.Year, visibleMonth.Month, 1);

        // A focused day outside the shown month moves to the first of the shown month, so focus
        // stays inside it. For example, an active day in March while April is shown becomes April
        // 1.
        if (activeDate.Year != visibleMonth.Year || activeDate.Month != visibleMonth.Month)
        {
            activeDate = visibleMonth;
        }

        DateTime firstDate = CalendarGrid.Start(visibleMonth);
        var days = new List<DateCalendarDay>(42);
        for (int offset = 0; offset < 42; offset++)
        {
            DateTime date = firstDate.AddDays(offset);
            days.Add(new DateCalendarDay
            {
                Date = date,
                IsOtherMonth = date.Month != visibleMonth.Month,
                IsToday = date == today,
                IsSelected = selected.HasValue && date == selected.Value.Date,
                IsActive = date == activeDate
            });
        }

        return PartialView(new DateCalendarViewModel
        {
            Month = visibleMonth,
            Today = today,
            Weekdays = CalendarGrid.Weekdays(),
            Days = days
        });
    }
}
