// Stand-in for Google.Apis.Calendar.v3 (not served): calendar list, events and colours, read from the calendar
// data file that GOOGLE_CALENDAR_DATA names (default: calendar.json in the current folder).
using System.Net;
using CalendarServer;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;

namespace Google.Apis.Calendar.v3
{
    public class CalendarService
    {
        public CalendarService(BaseClientService.Initializer initializer)
        {
            // Like the API, nothing is answered without a signed-in user's access token.
            if ((initializer.HttpClientInitializer as UserCredential)?.Token?.AccessToken == null)
                throw new GoogleApiException("calendar", "Request had invalid authentication credentials.") { HttpStatusCode = HttpStatusCode.Unauthorized };
            var file = Environment.GetEnvironmentVariable("GOOGLE_CALENDAR_DATA") ?? "calendar.json";
            var data = CalendarData.Read(file);
            CalendarList = new CalendarListResource(data);
            Events = new EventsResource(data);
            Colors = new ColorsResource(data);
        }

        public CalendarListResource CalendarList { get; }
        public EventsResource Events { get; }
        public ColorsResource Colors { get; }

        public static class Scope
        {
            public const string CalendarReadonly = "https://www.googleapis.com/auth/calendar.readonly";
        }
    }

    /// <summary>A request; the answer is computed from the data file.</summary>
    public abstract class DataRequest<T>
    {
        public Task<T> ExecuteAsync() => Task.FromResult(Execute());

        public abstract T Execute();
    }

    public class CalendarListResource
    {
        private readonly CalendarData data;

        internal CalendarListResource(CalendarData data) => this.data = data;

        public ListRequest List() => new(data);

        public class ListRequest : DataRequest<Data.CalendarList>
        {
            private readonly CalendarData data;

            internal ListRequest(CalendarData data) => this.data = data;

            public override Data.CalendarList Execute() => new()
            {
                Items = data.Calendars.Select(c => new CalendarListEntry
                {
                    Id = c.Id,
                    Summary = c.Name,
                    Description = c.Description,
                    BackgroundColor = c.Color,
                    ColorId = c.Color == null ? null : (Array.IndexOf(ColorsResource.Palette(data), c.Color) + 1).ToString(),
                    Primary = c.IsDefault,
                }).ToList(),
            };
        }
    }

    public class EventsResource
    {
        private readonly CalendarData data;

        internal EventsResource(CalendarData data) => this.data = data;

        public ListRequest List(string calendarId) => new(data, calendarId);

        /// <summary>The events of a calendar that end after TimeMin and start before TimeMax, a page of MaxResults at a time.</summary>
        public class ListRequest : DataRequest<Data.Events>
        {
            private readonly CalendarData data;
            private readonly string calendarId;

            internal ListRequest(CalendarData data, string calendarId) => (this.data, this.calendarId) = (data, calendarId);

            public DateTimeOffset? TimeMinDateTimeOffset { get; set; }
            public DateTimeOffset? TimeMaxDateTimeOffset { get; set; }
            public bool? SingleEvents { get; set; }
            public int? MaxResults { get; set; }
            public string? PageToken { get; set; }

            public override Data.Events Execute()
            {
                var calendar = data.Calendars.FirstOrDefault(c => c.Id == calendarId)
                    ?? throw new GoogleApiException("calendar", $"Not Found: {calendarId}") { HttpStatusCode = HttpStatusCode.NotFound };
                var events = calendar.Items
                    .Select(item => (Item: item, Start: ToOffset(item.Start, item), End: ToOffset(item.End, item)))
                    .Where(e => (TimeMinDateTimeOffset == null || e.End > TimeMinDateTimeOffset) && (TimeMaxDateTimeOffset == null || e.Start < TimeMaxDateTimeOffset))
                    .OrderBy(e => e.Start)
                    .ToList();
                var skip = int.Parse(PageToken ?? "0");
                var take = MaxResults ?? 250;
                return new Data.Events
                {
                    Items = events.Skip(skip).Take(take).Select(e => new Event
                    {
                        Id = e.Item.Id,
                        Summary = e.Item.Subject,
                        Location = e.Item.Location,
                        Description = e.Item.Description,
                        Start = EventDateTime.Of(e.Item, e.Start, e.Item.Start),
                        End = EventDateTime.Of(e.Item, e.End, e.Item.End),
                    }).ToList(),
                    NextPageToken = skip + take < events.Count ? (skip + take).ToString() : null,
                };
            }

            // An all-day item is a date, whatever the zone: its day in the zone of the request.
            private DateTimeOffset ToOffset(DateTime time, CalendarItemEntry item) =>
                item.IsAllDay ? new DateTimeOffset(time, (TimeMinDateTimeOffset ?? TimeMaxDateTimeOffset)?.Offset ?? TimeSpan.Zero) : data.ToOffset(time, item);
        }
    }

    public class ColorsResource
    {
        private readonly CalendarData data;

        internal ColorsResource(CalendarData data) => this.data = data;

        public GetRequest Get() => new(data);

        internal static string[] Palette(CalendarData data) => data.Calendars.Select(c => c.Color).OfType<string>().Distinct().ToArray();

        /// <summary>The palette: one colour id for each colour the calendars use.</summary>
        public class GetRequest : DataRequest<Data.Colors>
        {
            private readonly CalendarData data;

            internal GetRequest(CalendarData data) => this.data = data;

            public override Data.Colors Execute() => new()
            {
                Calendar = Palette(data).Select((color, i) => (color, i)).ToDictionary(c => (c.i + 1).ToString(), c => new ColorDefinition { Background = c.color }),
            };
        }
    }
}

namespace Google.Apis.Calendar.v3.Data
{
    public class CalendarList
    {
        public IList<CalendarListEntry> Items { get; set; }
    }

    public class CalendarListEntry
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string BackgroundColor { get; set; }
        public string ColorId { get; set; }
        public bool? Primary { get; set; }
    }

    public class Events
    {
        public IList<Event> Items { get; set; }
        public string NextPageToken { get; set; }
    }

    public class Event
    {
        public string Id { get; set; }
        public string Summary { get; set; }
        public string Location { get; set; }
        public string Description { get; set; }
        public EventDateTime Start { get; set; }
        public EventDateTime End { get; set; }
    }

    /// <summary>An all-day event has a Date (yyyy-MM-dd), a timed one a DateTimeDateTimeOffset.</summary>
    public class EventDateTime
    {
        public string Date { get; set; }
        public DateTimeOffset? DateTimeDateTimeOffset { get; set; }

        internal static EventDateTime Of(CalendarServer.CalendarItemEntry item, DateTimeOffset time, DateTime clockTime) => item.IsAllDay
            ? new EventDateTime { Date = clockTime.ToString("yyyy-MM-dd") }
            : new EventDateTime { DateTimeDateTimeOffset = time };
    }

    public class Colors
    {
        public IDictionary<string, ColorDefinition> Calendar { get; set; }
    }

    public class ColorDefinition
    {
        public string Background { get; set; }
    }
}
