using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace ManicTime.Office365Calendar.Models;

/// <summary>A calendar of the mailbox (Graph's calendar resource).</summary>
public class Office365Calendar
{
    public string Id { get; set; }
    public string Name { get; set; }

    /// <summary>"#RRGGBB", or null when the calendar has no colour.</summary>
    [JsonPropertyName("hexColor")]
    public string? Color { get; set; }

    [JsonPropertyName("isDefaultCalendar")]
    public bool IsDefault { get; set; }
}

public class Location
{
    public string DisplayName { get; set; }
}

/// <summary>A date and time as the calendar keeps it: clock time in a named time zone.</summary>
public class CalendarItemDateTime
{
    public DateTime DateTime { get; set; }
    public string TimeZone { get; set; }
}

/// <summary>An item of a calendar view (Graph's event resource).</summary>
public class CalendarItem
{
    public string Id { get; set; }
    public string Subject { get; set; }
    public Location? Location { get; set; }
    public List<string>? Categories { get; set; }
    public bool IsAllDay { get; set; }
    public CalendarItemDateTime Start { get; set; }
    public CalendarItemDateTime End { get; set; }
}

public class CalendarWithItems
{
    public CalendarWithItems(Office365Calendar calendar, CalendarItem[] items)
    {
        Calendar = calendar;
        Items = items;
    }

    public Office365Calendar Calendar { get; }
    public CalendarItem[] Items { get; }
}

/// <summary>The mailbox's time zone, as Graph names it.</summary>
public class Office365TimeZone
{
    public string TimeZone { get; set; }
}

public class Office365CalendarItemStartEnd
{
    public DateTime StartTime { get; set; }
    public DateTime EndTime { get; set; }
}
