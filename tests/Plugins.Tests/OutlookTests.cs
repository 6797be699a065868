using ClientPlugins.Timelines.OutlookCalendar;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.Helpers;
using Xunit;

namespace Plugins.Tests;

public class OutlookTests
{
    private const string SourceType = OutlookCalendarPlugin.SourceTypeName;

    [Fact]
    public void Registration_TimelineTypeSourceTypePageFetcherAndLoader()
    {
        using var host = new TestHost();
        var registry = host.Loader.Registry;
        Assert.True(registry.TimelineTypes[OutlookCalendarPlugin.TimelineTypeName].AllowMultipleInstances);
        Assert.IsType<OutlookCalendarTimeline>(registry.Create(SourceType, OutlookCalendarPlugin.TimelineTypeName));
        Assert.True(registry.SourceTypes.ContainsKey(SourceType));
        Assert.IsType<AddOutlookCalendarSourceTimelineViewModel>(registry.AddTimelinePages[SourceType]());
        Assert.IsType<OutlookCalendarActivityFetcher>(registry.ActivityFetchers[SourceType]);
        Assert.IsType<OutlookCalendarDayViewLoader>(registry.DayViewLoaders[SourceType]);
    }

    [Fact]
    public void DayView_ReportsTheComFailureForThatTimeline()
    {
        using var host = new TestHost();
        var timeline = (OutlookCalendarTimeline)host.Loader.Registry.Create(SourceType, OutlookCalendarPlugin.TimelineTypeName);
        timeline.OutlookCalendars.Add(new OutlookCalendar { Name = "Calendar" });
        var (result, error) = host.Loader.LoadDay([timeline], new DateTime(2026, 12, 1), new DateTime(2026, 12, 2))[timeline];
        Assert.Null(result);
        Assert.NotNull(error);
    }

    [Fact]
    public void Page_EditedTimelineWithTheDefaultCalendar_SavesTheTickedFolders()
    {
        using var host = new TestHost();
        var timeline = (OutlookCalendarTimeline)host.Loader.Registry.Create(SourceType, OutlookCalendarPlugin.TimelineTypeName);
        timeline.OutlookCalendars.Add(new OutlookCalendar { Name = "Calendar", Color = 1 });
        timeline.OutlookCalendars.Add(new OutlookCalendar { Name = "Team", Color = 2, OutlookCalendarId = "team" });
        var page = (AddOutlookCalendarSourceTimelineViewModel)host.Loader.Registry.AddTimelinePages[SourceType]();
        page.State.EditedTimeline = timeline;
        page.CalendarList = [Folder("team", true), Folder("trips", true), Folder("other", false)];

        Assert.True(page.CanMoveToNextPage().Result);
        Assert.Same(timeline, page.State.UpdatedTimelines.Single());
        Assert.Equal(new[] { ("team", 2), ("trips", RandomColorGenerator.GetRandomColor("trips")) }, timeline.OutlookCalendars.Select(c => (c.OutlookCalendarId, c.Color)));
    }

    private static OutlookCalendarModelItem Folder(string id, bool ticked) => new() { OutlookCalendarFolder = new OutlookCalendarFolder { Id = id, Name = id }, IsChecked = ticked };

    [Fact]
    public void Groups_FirstCategoryOrTheDefaultGroup()
    {
        var groups = new OutlookGroups { new Group { DisplayName = "Work" }, new Group { DisplayName = "Travel" } };
        Assert.Throws<Exception>(() => groups.GetGroup("Work"));

        var first = new Group { DisplayName = "First calendar" };
        groups.SetDefaultGroup(first);
        var second = new Group { DisplayName = "Second calendar" };
        groups.SetDefaultGroup(second);
        Assert.DoesNotContain(first, groups);

        Assert.Equal("Travel", groups.GetGroup("Travel; Work").DisplayName);
        Assert.Same(second, groups.GetGroup("Holiday; Work"));
        Assert.Same(second, groups.GetGroup("work"));
        Assert.Same(second, groups.GetGroup(""));
    }

    [Fact]
    public void CategoryColors_KnownIndexesOnly()
    {
        Assert.Equal(ColorHelper.RgbValuesToColor(225, 225, 225), OutlookGroups.MapOutlookColorToColor(0));
        Assert.Equal(ColorHelper.RgbValuesToColor(254, 214, 234), OutlookGroups.MapOutlookColorToColor(25));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(26));
        Assert.Throws<ArgumentOutOfRangeException>(() => OutlookGroups.MapOutlookColorToColor(-1));
    }
}
