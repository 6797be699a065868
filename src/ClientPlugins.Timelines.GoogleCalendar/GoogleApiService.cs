using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Shared.Helpers;
using Google.Apis.Calendar.v3;
using Google.Apis.Calendar.v3.Data;

namespace ManicTime.GoogleCalendar
{
    /// <summary>The events of one calendar.</summary>
    public class CalendarEventGroup
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public int Color { get; set; }
        public CalendarEvent[] CalendarEvents { get; set; }
    }

    public class CalendarEvent
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public bool IsAllDay { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
    }

    /// <summary>
    /// Reads calendars, their events and colours through the Calendar API.
    /// </summary>
    public static class GoogleApiService
    {
        private static readonly int DefaultColor = ColorHelper.RgbValuesToColor(66, 133, 244);

        /// <summary>
        /// The single events in from..to of each calendar, or of the primary calendar when no
        /// calendar ids are given, one group a calendar. Times are local; an all-day event starts
        /// at its day's midnight.
        /// </summary>
        public static async Task<CalendarEventGroup[]> GetCalendarEventsAsync(CalendarService service, DateTime from, DateTime to, string[] calendarIds, IDictionary<string, ColorDefinition> colors)
        {
            var calendars = (await GetCalendarListAsync(service).ConfigureAwait(false)).Items;
            var ids = calendarIds != null && calendarIds.Length > 0
                ? calendarIds
                : calendars.Where(c => c.Primary == true).Select(c => c.Id).ToArray();

            var groups = new List<CalendarEventGroup>();
            foreach (var id in ids)
            {
                var calendar = calendars.FirstOrDefault(c => c.Id == id);
                groups.Add(new CalendarEventGroup
                {
                    Id = id,
                    Title = calendar?.Summary ?? id,
                    Color = GetColor(calendar, colors),
                    CalendarEvents = (await GetEventsAsync(service, id, from, to).ConfigureAwait(false)).Select(ToCalendarEvent).ToArray(),
                });
            }
            return groups.ToArray();
        }

        public static Task<CalendarList> GetCalendarListAsync(CalendarService service)
        {
            return service.CalendarList.List().ExecuteAsync();
        }

        public static async Task<IDictionary<string, ColorDefinition>> GetColorsAsync(CalendarService service)
        {
            return (await service.Colors.Get().ExecuteAsync().ConfigureAwait(false)).Calendar;
        }

        private static async Task<List<Event>> GetEventsAsync(CalendarService service, string calendarId, DateTime from, DateTime to)
        {
            var events = new List<Event>();
            string pageToken = null;
            do
            {
                var request = service.Events.List(calendarId);
                request.TimeMinDateTimeOffset = from;
                request.TimeMaxDateTimeOffset = to;
                request.SingleEvents = true;
                request.PageToken = pageToken;
                var page = await request.ExecuteAsync().ConfigureAwait(false);
                events.AddRange(page.Items ?? Enumerable.Empty<Event>());
                pageToken = page.NextPageToken;
            }
            while (pageToken != null);
            return events;
        }

        // The calendar's colour from the palette, else its own background colour.
        private static int GetColor(CalendarListEntry calendar, IDictionary<string, ColorDefinition> colors)
        {
            var color = calendar?.ColorId != null && colors != null && colors.TryGetValue(calendar.ColorId, out var definition)
                ? definition.Background
                : calendar?.BackgroundColor;
            return color == null ? DefaultColor : ColorHelper.ToRgb(color);
        }

        private static CalendarEvent ToCalendarEvent(Event e)
        {
            var isAllDay = e.Start.Date != null;
            return new CalendarEvent
            {
                Id = e.Id,
                Summary = e.Summary,
                Location = e.Location,
                Description = e.Description,
                IsAllDay = isAllDay,
                StartTime = isAllDay ? ParseDate(e.Start.Date) : e.Start.DateTimeDateTimeOffset.Value.ToLocalTime(),
                EndTime = isAllDay ? ParseDate(e.End.Date) : e.End.DateTimeDateTimeOffset.Value.ToLocalTime(),
            };
        }

        private static DateTimeOffset ParseDate(string date) =>
            new DateTimeOffset(DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal));
    }
}
