// Stand-in for the calendar servers that can't be had: Microsoft Graph's calendar calls (under /v1.0) and Exchange
// Web Services' FindItem (/EWS/Exchange.asmx, Basic authentication), answered from the calendar data file, on loopback.
using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;

namespace CalendarServer
{
    public static class Server
    {
        private const int PageSize = 10;

        /// <summary>The server over a calendar data file, listening on the addresses given (port 0: any free port).</summary>
        public static WebApplication Create(string dataFile, params string[] urls)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(urls);
            builder.WebHost.UseKestrelHttpsConfiguration();
            builder.WebHost.ConfigureKestrel(kestrel => kestrel.ConfigureHttpsDefaults(https => https.ServerCertificate = LoopbackCertificate.Get()));
            var app = builder.Build();
            var data = CalendarData.Read(dataFile);

            var graph = app.MapGroup("/v1.0").AddEndpointFilter(async (context, next) =>
                context.HttpContext.Request.Headers.Authorization.ToString() is var authorization && authorization.StartsWith("Bearer ") && authorization.Length > 7
                    ? await next(context)
                    : Results.Json(new { error = new { code = "InvalidAuthenticationToken", message = "Access token is empty." } }, statusCode: 401));

            graph.MapGet("/me/calendars", () => new
            {
                value = data.Calendars.Select(c => new { id = c.Id, name = c.Name, hexColor = c.Color ?? "", isDefaultCalendar = c.IsDefault }),
            });

            graph.MapGet("/me/mailboxSettings/timeZone", () => new { value = data.TimeZone });

            // The items that overlap the view, a page at a time; times in UTC, or in the zone the Prefer header names.
            graph.MapGet("/me/calendars/{id}/calendarView", (HttpRequest request, string id, string startDateTime, string endDateTime, int? skip) =>
            {
                var calendar = data.Calendars.FirstOrDefault(c => c.Id == id);
                if (calendar == null)
                    return Results.Json(new { error = new { code = "ErrorItemNotFound", message = "The specified object was not found in the store." } }, statusCode: 404);
                var zone = TimeZoneInfo.FindSystemTimeZoneById(PreferredTimeZone(request) ?? "UTC");
                var items = data.InView(calendar.Items, CalendarData.ParseTime(startDateTime), CalendarData.ParseTime(endDateTime)).ToList();
                var offset = skip ?? 0;
                var page = new Dictionary<string, object?>
                {
                    ["value"] = items.Skip(offset).Take(PageSize).Select(i => new
                    {
                        id = i.Id,
                        subject = i.Subject,
                        location = new { displayName = i.Location ?? "" },
                        categories = i.Categories ?? new List<string>(),
                        isAllDay = i.IsAllDay,
                        start = new { dateTime = Clock(i.Start, i, zone), timeZone = zone.Id },
                        end = new { dateTime = Clock(i.End, i, zone), timeZone = zone.Id },
                    }),
                };
                if (offset + PageSize < items.Count)
                    page["@odata.nextLink"] = $"{request.Scheme}://{request.Host}{request.Path}?startDateTime={Uri.EscapeDataString(startDateTime)}&endDateTime={Uri.EscapeDataString(endDateTime)}&skip={offset + PageSize}";
                return Results.Json(page);

                // An all-day item keeps its date whatever the zone.
                string Clock(DateTime time, CalendarItemEntry item, TimeZoneInfo zone) =>
                    (item.IsAllDay ? time : TimeZoneInfo.ConvertTime(data.ToOffset(time, item), zone).DateTime).ToString("yyyy-MM-ddTHH:mm:ss.fffffff", CultureInfo.InvariantCulture);
            });

            app.MapPost("/EWS/Exchange.asmx", (HttpRequest request) => Ews.FindItem(request, data));

            return app;
        }

        private static string? PreferredTimeZone(HttpRequest request) =>
            request.Headers["Prefer"].Select(p => p?.Trim()).FirstOrDefault(p => p != null && p.StartsWith("outlook.timezone="))?["outlook.timezone=".Length..].Trim('"');
    }
}
