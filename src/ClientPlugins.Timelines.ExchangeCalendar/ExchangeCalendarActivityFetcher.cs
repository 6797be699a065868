/*
 * Turns a range of day numbers into timeline activities, one for each entry fetched from the
 * Office 365 calendar service. Enumerate converts both day numbers into dates, fetches the entries
 * for that span with the stored credentials, orders them by end time and yields the activities one
 * at a time. Because the method is an iterator, nothing in it runs, the fetch included, until a
 * caller starts enumerating the result.
 */
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Instants;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarActivityFetcher : Finkit.ManicTime.Client.Plugins.IActivityFetcher
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _iPe;
    private readonly GlobalAppSettings _globalAppSettings;


    public ExchangeCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe,
        GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalenderService = office365CalenderService;
        _iPe = iIpe;
        _globalAppSettings = globalAppSettings;
    }

    public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
        DefaultNodeBehavior defaultNodeBehavior)
    {
        // One group is created per enumeration, and every yielded activity points to this same
        // instance.
        var firstActivityGroup = _timelineEntityFactory.Create<Group>(timeline);

        // Blocks on the async fetch through Result; the day numbers are turned into dates through
        // the app settings first, the last day up to its end.
        var calendarItems =
            _office365CalenderService.GetCalenderEntries(_credentials, DayStamp.FromInt(startDate).SelectFromSettings(_globalAppSettings).ToDateTime(),
                    DayStamp.FromInt(endDate).SelectFromSettings(_globalAppSettings).ToDateTime().AddDays(1)).Result
                .OrderBy(a => a.EndTime);

        // OrderBy is deferred, so the entries are sorted when this loop begins; an empty result
        // from the service yields no activities.
        foreach (var calendarItem in calendarItems)
        {
            var activity = _timelineEntityFactory.Create<Activity>(timeline);
            activity.Group = firstActivityGroup;
            activity.StartTime = calendarItem.StartTime;
            activity.EndTime = calendarItem.EndTime;
            // Start, end and subject are copied as the service returns them, with no clipping to
            // the requested day range.
            activity.Description = calendarItem.Subject;

            yield return activity;
        }
    }
}
