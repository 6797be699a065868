using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using ManicTime.Office365Calendar.Models;

namespace ManicTime.Office365Calendar;

/// <summary>
/// Microsoft Graph's calendar calls, with the user's access token. The base address is
/// GRAPH_BASE_ADDRESS when set, else Graph's own.
/// </summary>
public class DataAccessApi
{
    private static readonly HttpClient HttpClient = new();

    private readonly Uri _baseAddress = new(Environment.GetEnvironmentVariable("GRAPH_BASE_ADDRESS") ?? "https://graph.microsoft.com/v1.0/");

    public async Task<Models.Office365Calendar[]> GetCalendars(string accessToken)
    {
        var calendars = (await GetAsync<Page<Models.Office365Calendar>>(accessToken, "me/calendars").ConfigureAwait(false)).Value;
        // A calendar without a colour has an empty hex colour.
        foreach (var calendar in calendars.Where(c => c.Color == ""))
            calendar.Color = null;
        return calendars;
    }

    /// <summary>The items of the calendar that overlap from..to, page after page.</summary>
    public async IAsyncEnumerable<CalendarItem> GetCalendarItemsForCalendar(string accessToken, string calendarId, DateTime from, DateTime to)
    {
        string? next = $"me/calendars/{Uri.EscapeDataString(calendarId)}/calendarView?startDateTime={Iso(from)}&endDateTime={Iso(to)}";
        while (next != null)
        {
            var page = await GetAsync<Page<CalendarItem>>(accessToken, next).ConfigureAwait(false);
            foreach (var item in page.Value)
                yield return item;
            next = page.NextLink;
        }
    }

    public async Task<Office365TimeZone> GetCalendarTimeZoneSetting(string accessToken)
    {
        var setting = await GetAsync<Setting>(accessToken, "me/mailboxSettings/timeZone").ConfigureAwait(false);
        return new Office365TimeZone { TimeZone = setting.Value };
    }

    private async Task<T> GetAsync<T>(string accessToken, string address)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_baseAddress, address));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        using var response = await HttpClient.SendAsync(request).ConfigureAwait(false);
        response.EnsureSuccessStatusCode();
        return (await response.Content.ReadFromJsonAsync<T>().ConfigureAwait(false))!;
    }

    // A time of this machine, with its offset.
    private static string Iso(DateTime time) => Uri.EscapeDataString(new DateTimeOffset(time).ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture));

    /// <summary>Graph's answer for a list: a page of values and the next page's address.</summary>
    private sealed class Page<T>
    {
        [JsonPropertyName("value")]
        public T[] Value { get; set; } = Array.Empty<T>();

        [JsonPropertyName("@odata.nextLink")]
        public string? NextLink { get; set; }
    }

    private sealed class Setting
    {
        [JsonPropertyName("value")]
        public string Value { get; set; }
    }
}
