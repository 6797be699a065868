/*
 * Holds one chosen calendar's name, integer color and OutlookCalendarId, all settable.
 */
namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendar {
    public string Name { get; set; } = null!;
    public int Color { get; set; }
    public string OutlookCalendarId { get; set; } = null!;
}
