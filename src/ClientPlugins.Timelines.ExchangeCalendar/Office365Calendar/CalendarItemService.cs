using System;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

public static class CalendarItemService
{
    /// <summary>
    /// The item's start and end in the destination time zone (an all-day item keeps its date, as
    /// Graph gives it at midnight with no real zone), clipped to from..to; null when the item lies
    /// outside from..to.
    /// </summary>
    public static Office365CalendarItemStartEnd? GetTimes(CalendarItem item, TimeZoneInfo destinationTimeZone, DateTime from, DateTime to)
    {
        var start = item.IsAllDay ? item.Start.DateTime : Convert(item.Start, destinationTimeZone);
        var end = item.IsAllDay ? item.End.DateTime : Convert(item.End, destinationTimeZone);
        if (end <= from || start >= to)
            return null;

        return new Office365CalendarItemStartEnd
        {
            StartTime = start < from ? from : start,
            EndTime = end > to ? to : end,
        };
    }

    private static DateTime Convert(CalendarItemDateTime time, TimeZoneInfo destinationTimeZone) =>
        TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(time.DateTime, DateTimeKind.Unspecified), TimeZoneInfo.FindSystemTimeZoneById(time.TimeZone), destinationTimeZone);
}

public static class Office365DefaultCalendarColor
{
    /// <summary>The colour (opaque 0xAARRGGBB) of a calendar that has none of its own.</summary>
    public static int Get() => unchecked((int)0xFF0078D4);
}
