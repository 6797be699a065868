using System.Text.Json;
using Microsoft.AspNetCore.Builder;

namespace Plugins.Tests;

/// <summary>The calendar server stand-in on loopback over test calendar data (Graph over HTTP, EWS over HTTPS); the Office 365 plugin pointed at it.</summary>
public sealed class CalendarServerFixture : IAsyncDisposable
{
    public const string UserName = "user@example.com";
    public const string Password = "secret";

    private readonly WebApplication server;

    public CalendarServerFixture()
    {
        static object Item(string id, string subject, string start, string end, bool allDay = false, string? location = null, string[]? categories = null, string? timeZone = null) =>
            new { id, subject, start, end, isAllDay = allDay, location, categories, timeZone };
        DataFile = Path.Combine(Directory.CreateTempSubdirectory("calendar-server").FullName, "calendar.json");
        File.WriteAllText(DataFile, JsonSerializer.Serialize(new
        {
            timeZone = TimeZoneInfo.Local.Id,
            userName = UserName,
            password = Password,
            calendars = new object[]
            {
                new { id = "work", name = "Work", color = "#3366FF", isDefault = true, items = new[]
                {
                    Item("a", "Standup", "2026-12-02T09:00:00", "2026-12-02T09:30:00", location: "Room 1", categories: ["Team", "Daily"]),
                    Item("b", "Release", "2026-12-01T22:00:00", "2026-12-02T02:00:00", location: "Lab"),
                    Item("c", "Holiday", "2026-12-02T00:00:00", "2026-12-03T00:00:00", allDay: true),
                    Item("d", "Trip", "2026-12-03T00:00:00", "2026-12-04T00:00:00", allDay: true),
                    Item("e", "Call", "2026-12-02T08:00:00", "2026-12-02T09:00:00", categories: ["Clients"], timeZone: "America/New_York"),
                    Item("f", "Late", "2026-12-02T23:00:00", "2026-12-03T01:00:00"),
                } },
                new { id = "home", name = "Home", isDefault = false, items = new[] { Item("g", "Gym", "2026-12-02T18:00:00", "2026-12-02T19:00:00") } },
                new { id = "busy", name = "Busy", color = "#AA0000", isDefault = false, items = Enumerable.Range(1, 12).Select(i => Item($"p{i}", $"Slot {i}", $"2026-12-02T{i + 6:00}:00:00", $"2026-12-02T{i + 6:00}:30:00")).ToArray() },
            },
        }));
        server = CalendarServer.Server.Create(DataFile, "http://127.0.0.1:0", "https://127.0.0.1:0");
        server.StartAsync().Wait();
        Environment.SetEnvironmentVariable("GRAPH_BASE_ADDRESS", server.Urls.First(u => u.StartsWith("http:")) + "/v1.0/");
        Environment.SetEnvironmentVariable("EWS_ADDRESS", server.Urls.First(u => u.StartsWith("https:")) + "/EWS/Exchange.asmx");
    }

    public string DataFile { get; }

    /// <summary>A time of the data's New York item on this machine.</summary>
    public static DateTime FromNewYork(string time) =>
        TimeZoneInfo.ConvertTime(DateTime.Parse(time), TimeZoneInfo.FindSystemTimeZoneById("America/New_York"), TimeZoneInfo.Local);

    public async ValueTask DisposeAsync() => await server.DisposeAsync();
}
