using System;
using System.Linq;
using System.Threading.Tasks;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

/// <summary>
/// Single wizard page that lists Outlook's calendar folders and saves the ticked ones into a new
/// or edited Outlook calendar timeline.
/// </summary>
public class AddOutlookCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState> {
    private readonly ITimelineFactory timelineFactory;

    private OutlookCalendarModelItem[] calendarList = Array.Empty<OutlookCalendarModelItem>();
    public OutlookCalendarModelItem[] CalendarList {
        get => calendarList;
        set {
            if (calendarList == value)
                return;
            calendarList = value;
            OnPropertyChanged(nameof(CalendarList));
        }
    }

    public AddOutlookCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory) {
        this.timelineFactory = timelineFactory;
        Name = Translation.Current["OutlookCalendar/NewTimelineWindow.Title"];
    }

    public override void OnViewLoaded(bool isReloaded) {
        base.OnViewLoaded(isReloaded);
        try {
            // An edited timeline keeps its ticks.
            var chosenIds = (State.EditedTimeline as OutlookCalendarTimeline)?.OutlookCalendars.Select(c => c.OutlookCalendarId).ToArray() ?? Array.Empty<string>();
            CalendarList = OutlookCalendarImporter.GetAllCalendarFolders()
                .Select(folder => new OutlookCalendarModelItem { OutlookCalendarFolder = folder, IsChecked = chosenIds.Contains(folder.Id) })
                .ToArray();
        }
        catch (Exception e) {
            ViewHelper.ShowError(WindowHost, e);
        }
    }

    public override Task<bool> CanMoveToNextPage() {
        var ticked = CalendarList.Where(x => x.IsChecked).Select(x => x.OutlookCalendarFolder).ToArray();
        if (!ticked.Any())
            return Task.FromResult(false);

        var timeline = (OutlookCalendarTimeline)(State.EditedTimeline ?? timelineFactory.Create(OutlookCalendarPlugin.SourceTypeName, OutlookCalendarPlugin.TimelineTypeName));
        // A calendar that stays ticked keeps its colour; a newly ticked one gets one of its own. The
        // default calendar, stored without an id, is no folder of the list.
        var colors = timeline.OutlookCalendars.Where(c => c.OutlookCalendarId != null).ToDictionary(c => c.OutlookCalendarId, c => c.Color);
        timeline.OutlookCalendars = ticked.Select(folder => new OutlookCalendar {
            Name = folder.Name,
            OutlookCalendarId = folder.Id,
            Color = colors.TryGetValue(folder.Id, out var color) ? color : RandomColorGenerator.GetRandomColor(folder.Name),
        }).ToList();

        if (State.EditedTimeline == null) {
            timeline.SourceTypeName = OutlookCalendarPlugin.SourceTypeName;
            timeline.SourceAddress = string.Empty;
            State.AddTimeline(timeline);
        }
        else {
            State.UpdateTimeline(timeline);
        }
        return Task.FromResult(true);
    }

    public override WizardModel<TimelineEditorWizardState> GetNextPage() {
        return null;
    }

    public override bool IsLastPage => true;
}
