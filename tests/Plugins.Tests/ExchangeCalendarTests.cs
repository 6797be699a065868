using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Plugins.Tests;

[CollectionDefinition("CalendarServer")]
public class CalendarServerCollection : ICollectionFixture<CalendarServerFixture>;

[Collection("CalendarServer")]
public class ExchangeCalendarTests : IDisposable
{
    private const string SourceType = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
    private readonly TestHost host = new();

    public ExchangeCalendarTests(CalendarServerFixture server)
    {
    }

    public void Dispose() => host.Dispose();

    /// <summary>A timeline whose stored token is valid, loaded as the sign-in stand-in loads it.</summary>
    private ExchangeCalendarTimeline Timeline(params string[]? selectedCalendars)
    {
        var timeline = (ExchangeCalendarTimeline)host.Loader.Registry.Create(SourceType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName);
        timeline.AccessToken = "token";
        timeline.ValidUntilUtc = DateTimeOffset.UtcNow.AddHours(1).ToString("o");
        timeline.SerializedTokenCache = [];
        timeline.SelectedCalendars = selectedCalendars;
        host.Loader.Services.GetRequiredService<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions(timeline);
        return timeline;
    }

    private Activity[] Import(ExchangeCalendarTimeline timeline, DateTime day)
    {
        var entities = host.Loader.Services.GetRequiredService<ITimelineEntityFactory>();
        return ExchangeCalendarImporter.GetEvents(timeline, () => entities.Create<Group>(timeline), () => entities.Create<Activity>(timeline), day, day.AddDays(1),
            host.Loader.Services.GetRequiredService<Office365CalendarService>(), password => password, TimeSpan.Zero);
    }

    private static string Line(Activity a) => $"{a.StartTime:dd HH:mm}-{a.EndTime:dd HH:mm} {a.Group?.DisplayName} {a.DisplayName ?? a.Description}";

    [Fact]
    public void Registration_TypeFactoriesSourceTypePageFetcherAndLoader()
    {
        var registry = host.Loader.Registry;
        Assert.True(registry.TimelineTypes[SourceType].AllowMultipleInstances);
        var timeline = registry.Create(SourceType, SourceType);
        Assert.IsType<ExchangeCalendarTimeline>(timeline);
        Assert.IsType<SingleGroupActivity>(registry.Create<Activity>(timeline));
        Assert.Equal(Finkit.ManicTime.Client.Views.WebTopics.HelpAddExchangeTimeline, registry.SourceTypes[SourceType].HelpTopic);
        Assert.IsType<AddExchangeCalendarSourceTimelineViewModel>(registry.AddTimelinePages[SourceType]());
        Assert.IsType<ExchangeCalendarActivityFetcher>(registry.ActivityFetchers[SourceType]);
        Assert.IsType<ExchangeCalendarDayViewLoader>(registry.DayViewLoaders[SourceType]);
    }

    [Fact]
    public void Activities_OfTheDefaultCalendarsOverTheDays_TimesAsTheyAre()
    {
        var activities = host.Loader.Registry.ActivityFetchers[SourceType].Enumerate(Timeline(), new DateOnly(2026, 12, 2).DayNumber, new DateOnly(2026, 12, 2).DayNumber, "", DefaultNodeBehavior.Expanded).ToArray();
        var call = FromNewYork("2026-12-02T08:00:00");
        Assert.Equal(new[]
        {
            "02 00:00-02 02:00  Release",
            "02 00:00-03 00:00  Holiday",
            "02 09:00-02 09:30  Standup",
            $"{call:dd HH:mm}-{call.AddHours(1):dd HH:mm}  Call",
            "02 23:00-03 00:00  Late",
        }.Order(), activities.Select(Line).Order());
    }

    [Fact]
    public void DayView_FollowsEveryPageOfTheCalendarView()
    {
        var timeline = Timeline();
        Assert.Equal(5, host.Loader.LoadDay([timeline], new DateTime(2026, 12, 2), new DateTime(2026, 12, 3))[timeline].Result!.Activities.Length);

        var busy = Import(Timeline("busy"), new DateTime(2026, 12, 2));
        Assert.Equal(12, busy.Length);
        Assert.All(busy, a => Assert.Equal(ColorHelper.ToRgb("#AA0000"), a.Group.Color));

        // a token the server refuses: the failed fetch is the timeline's error
        timeline.AccessToken = "";
        host.Loader.Services.GetRequiredService<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions(timeline);
        Assert.IsType<HttpRequestException>(host.Loader.LoadDay([timeline], new DateTime(2026, 12, 2), new DateTime(2026, 12, 3))[timeline].Error!.InnerException);
    }

    [Fact]
    public void Import_SelectedCalendarsEachItsGroup_AllDayOfTheDay_ClippedToTheDay()
    {
        var activities = Import(Timeline("work", "home"), new DateTime(2026, 12, 2));
        var call = FromNewYork("2026-12-02T08:00:00");
        Assert.Equal(new[]
        {
            "02 00:00-02 02:00 Work Release(Lab)",
            "02 00:00-03 00:00 Work Holiday",
            "02 09:00-02 09:30 Work Standup(Room 1), [Team, Daily]",
            $"{call:dd HH:mm}-{call.AddHours(1):dd HH:mm} Work Call[Clients]",
            "02 23:00-03 00:00 Work Late",
            "02 18:00-02 19:00 Home Gym",
        }.Order(), activities.Select(Line).Order());
        Assert.False(activities.Single(a => a.DisplayName == "Holiday").IsActive);
        Assert.Equal(NoColorGroupColor, activities.Single(a => a.DisplayName == "Gym").Group.Color);
    }

    [Fact]
    public void Import_NoSelection_OneAllCalendarsGroupOfTheDefaultCalendars()
    {
        var activities = Import(Timeline(), new DateTime(2026, 12, 3));
        Assert.Equal(new[] { "03 00:00-03 01:00 All calendars Late", "03 00:00-04 00:00 All calendars Trip" }, activities.Select(Line).Order());
    }

    [Fact]
    public void LegacyImport_OverExchangeWebServices_WithTheStoredUserNameAndPassword()
    {
        var timeline = (ExchangeCalendarTimeline)host.Loader.Registry.Create(SourceType, SourceType);
        timeline.Properties["username"] = CalendarServerFixture.UserName;
        timeline.Properties["password"] = CalendarServerFixture.Password;
        var call = FromNewYork("2026-12-02T08:00:00");
        Assert.Equal(new[]
        {
            "02 00:00-02 02:00 Exchange365WS Release(Lab)",
            "02 00:00-03 00:00 Exchange365WS Holiday",
            "02 09:00-02 09:30 Exchange365WS Standup(Room 1)[Team, Daily]",
            $"{call:dd HH:mm}-{call.AddHours(1):dd HH:mm} Exchange365WS Call[Clients]",
            "02 23:00-03 00:00 Exchange365WS Late",
        }.Order(), Import(timeline, new DateTime(2026, 12, 2)).Select(Line).Order());

        timeline.Properties["password"] = "wrong";
        Assert.Throws<System.ServiceModel.Security.MessageSecurityException>(() => Import(timeline, new DateTime(2026, 12, 2)));
    }

    private static int NoColorGroupColor => ColorHelper.RgbValuesToColor(166, 1, 27);

    private static DateTime FromNewYork(string time) => CalendarServerFixture.FromNewYork(time);
}
