// The calendar data file that the calendar stand-ins answer from (stubs/CalendarServer, stubs/Google.Apis.Calendar.v3).
using System.IO;
using System.Text.Json;

namespace CalendarServer
{
    /// <summary>The mailbox time zone, the user's name and password, and the calendars with their items.</summary>
    internal class CalendarData
    {
        public string TimeZone { get; set; } = "UTC";
        public string? UserName { get; set; }
        public string? Password { get; set; }
        public List<CalendarEntry> Calendars { get; set; } = new();

        public static CalendarData Read(string file) =>
            JsonSerializer.Deserialize<CalendarData>(File.ReadAllText(file), new JsonSerializerOptions(JsonSerializerDefaults.Web))!;

        /// <summary>The items that overlap from..to (end after from, start before to), by start.</summary>
        public IEnumerable<CalendarItemEntry> InView(IEnumerable<CalendarItemEntry> items, DateTimeOffset from, DateTimeOffset to) =>
            items.Where(i => ToOffset(i.End, i) > from && ToOffset(i.Start, i) < to).OrderBy(i => ToOffset(i.Start, i));

        /// <summary>A time of a request: one without an offset is UTC.</summary>
        public static DateTimeOffset ParseTime(string text) =>
            DateTimeOffset.Parse(text, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AssumeUniversal);

        /// <summary>A time of an item (in the item's time zone, else the mailbox's) as an instant.</summary>
        public DateTimeOffset ToOffset(DateTime time, CalendarItemEntry item)
        {
            var zone = TimeZoneInfo.FindSystemTimeZoneById(item.TimeZone ?? TimeZone);
            return new DateTimeOffset(time, zone.GetUtcOffset(time));
        }
    }

    internal class CalendarEntry
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        public string? Description { get; set; }
        public string? Color { get; set; }
        public bool IsDefault { get; set; }
        public List<CalendarItemEntry> Items { get; set; } = new();
    }

    internal class CalendarItemEntry
    {
        public string Id { get; set; } = "";
        public string Subject { get; set; } = "";
        public string? Location { get; set; }
        public string? Description { get; set; }
        public List<string>? Categories { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public string? TimeZone { get; set; }
        public bool IsAllDay { get; set; }
    }
}
