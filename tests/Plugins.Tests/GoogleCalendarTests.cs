using System.Text.Json;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
using Xunit;

namespace Plugins.Tests;

[Collection("GoogleCalendarData")]
public class GoogleCalendarTests : IDisposable
{
    private const string SourceType = GoogleCalendarPlugin.SourceTypeName;
    private readonly TestHost host = new();
    private readonly string dataFile;

    public GoogleCalendarTests()
    {
        static object Item(string id, string subject, string start, string end, bool allDay = false, string? location = null, string? description = null) =>
            new { id, subject, start, end, isAllDay = allDay, location, description };
        dataFile = Path.Combine(host.DataDir, "calendar.json");
        File.WriteAllText(dataFile, JsonSerializer.Serialize(new
        {
            timeZone = TimeZoneInfo.Local.Id,
            calendars = new object[]
            {
                new { id = "work", name = "Work", color = "#3366FF", isDefault = true, items = new[]
                {
                    Item("a", "Day start", "2026-12-02T00:00:00", "2026-12-02T01:00:00"),
                    Item("b", "Release", "2026-12-01T22:00:00", "2026-12-02T02:00:00"),
                    Item("c", "Holiday", "2026-12-02T00:00:00", "2026-12-03T00:00:00", allDay: true),
                    Item("d", "Review", "2026-12-02T10:00:00", "2026-12-02T11:00:00", location: "Room 1", description: "Slides"),
                } },
                new { id = "home", name = "Home", color = "#33AA33", isDefault = false, items = new[] { Item("e", "Gym", "2026-12-03T18:00:00", "2026-12-03T19:00:00") } },
                new { id = "other", name = "Other", isDefault = false, items = new[] { Item("f", "Not shown", "2026-12-02T12:00:00", "2026-12-02T13:00:00") } },
            },
        }));
        Environment.SetEnvironmentVariable("GOOGLE_CALENDAR_DATA", dataFile);
    }

    public void Dispose() => host.Dispose();

    /// <summary>A signed-in timeline: the sign-in stand-in stores a token response under its key, as the start's google-signin does.</summary>
    private GoogleCalendarTimeline Timeline(string key, params string[]? calendars)
    {
        var contentDir = host.Loader.Plugins.Single(p => p.Assembly == typeof(GoogleCalendarPlugin).Assembly).Context.ContentDir;
        new FileDataStore(contentDir, true).StoreAsync(key, new TokenResponse { AccessToken = "token", RefreshToken = "refresh", ExpiresInSeconds = 3600, IssuedUtc = DateTime.UtcNow }).Wait();
        var timeline = (GoogleCalendarTimeline)host.Loader.Registry.Create(SourceType, GoogleCalendarPlugin.TimelineTypeName);
        timeline.TimelineKey = key;
        timeline.CalendarsToShow = calendars;
        return timeline;
    }

    private static string[] Lines(IEnumerable<Activity> activities) =>
        activities.OrderBy(a => a.StartTime).ThenBy(a => a.EndTime).Select(a => $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Group.DisplayName} {a.DisplayName} {a.IsActive}").ToArray();

    [Fact]
    public void Registration_DynamicTimelineTypeAndSourceType()
    {
        var registry = host.Loader.Registry;
        var timeline = registry.Create(SourceType, GoogleCalendarPlugin.TimelineTypeName);
        Assert.IsType<GoogleCalendarTimeline>(timeline);
        Assert.Equal((GoogleCalendarPlugin.TimelineTypeName, GoogleCalendarPlugin.TimelineTypeName), (timeline.TypeName, timeline.GenericTypeName));
        Assert.Same(registry.TimelineTypes[GoogleCalendarPlugin.TimelineTypeName], timeline.TimelineType);
        Assert.True(registry.SourceTypes.ContainsKey(SourceType));
        Assert.IsType<AddGoogleCalendarTimelineViewModel>(registry.AddTimelinePages[SourceType]());
        Assert.IsType<GoogleCalendarActivityFetcher>(registry.ActivityFetchers[SourceType]);
        Assert.IsType<GoogleCalendarDayViewLoader>(registry.DayViewLoaders[SourceType]);
    }

    [Fact]
    public void Activities_OfTheChosenCalendarsDayByDay()
    {
        var activities = host.Loader.Registry.ActivityFetchers[SourceType].Enumerate(Timeline("key1", "work", "home"), new DateOnly(2026, 11, 30).DayNumber, new DateOnly(2026, 12, 3).DayNumber, "", DefaultNodeBehavior.Expanded).ToArray();
        Assert.Equal(new[]
        {
            "01 22:00-02 00:00 Work Release True",
            "02 00:00-02 01:00 Work Day start True",
            "02 00:00-02 02:00 Work Release True",
            "02 00:00-03 00:00 Work Holiday True",
            "02 10:00-02 11:00 Work Review (Room 1) True",
            "03 18:00-03 19:00 Home Gym True",
        }, Lines(activities));

        var review = activities.Single(a => a.DisplayName.StartsWith("Review"));
        Assert.Equal("work-d", review.SourceId);
        Assert.Contains("Slides", review.TooltipDescription);
        Assert.Equal(ColorHelper.ToRgb("#3366FF"), review.Group.Color);
    }

    [Fact]
    public void DayView_EachTimelineOnItsOwn_AFailingOneWithItsError()
    {
        var good = Timeline("key2");
        var bad = Timeline("key3", "work", "missing");
        var reports = host.Loader.LoadDay([bad, good], new DateTime(2026, 12, 2), new DateTime(2026, 12, 3));

        Assert.Null(reports[bad].Result);
        Assert.Contains("missing", reports[bad].Error!.ToString());
        // CalendarsToShow not set: the primary calendar; an event from the day before is clipped to the day.
        Assert.Equal(new[]
        {
            "02 00:00-02 01:00 Work Day start True",
            "02 00:00-02 02:00 Work Release True",
            "02 00:00-03 00:00 Work Holiday True",
            "02 10:00-02 11:00 Work Review (Room 1) True",
        }, Lines(reports[good].Result!.Activities));
    }
}
