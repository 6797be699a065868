/*
 * Loads calendar entries for the day view off the calling thread and hands the outcome back
 * through a callback. BeginLoad only queues the work, so it returns before any fetch happens. The
 * queued work fetches entries between the two local times, sorts them by start time and builds,
 * for each requested timeline, its own group and its own activities from that one list. On success
 * the callback gets the full map and a null exception; on failure it gets a null result for each
 * timeline and the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Instants;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Client.Views.DayView;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarDayViewLoader : IDayViewLoader
{
    private readonly ITimelineEntityFactory _timelineEntityFactory;
    private readonly Office365Credentials _credentials;
    private readonly Office365CalendarService _office365CalenderService;
    private readonly IPE _iPe;
    private readonly GlobalAppSettings _globalAppSettings;

    public ExchangeCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
        Office365Credentials credentials, Office365CalendarService office365CalenderService, IPE iIpe,
        GlobalAppSettings globalAppSettings)
    {
        _timelineEntityFactory = timelineEntityFactory;
        _credentials = credentials;
        _office365CalenderService = office365CalenderService;
        _iPe = iIpe;
        _globalAppSettings = globalAppSettings;
    }


    public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
        DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
    {
        // Everything inside this delegate runs as queued work, so errors from the fetch reach the
        // caller through onLoadComplete rather than being thrown from BeginLoad.
        ThreadHelper.QueueUserWorkItem(() =>
        {
            try
            {
                var timelines = timelinesWithTimestamps.Keys.ToArray();
                // Unlike the activity fetcher, this uses the end time as given, with no added day,
                // and sorts by start time. ToArray fetches once, so every timeline is built from
                // the same entries.
                var calendarItems = _office365CalenderService.GetCalenderEntries(_credentials, fromLocalTime, toLocalTime).Result
                    .OrderBy(a => a.StartTime)
                    .ToArray();

                var activitiesByTimeline = new Dictionary<Timeline, DayViewLoadResult>();
                foreach (var timeline in timelines)
                {
                    // Entities are created through the factory for a specific timeline, so nothing
                    // is shared between timelines: with two timelines, ten entries give twenty
                    // activities in two groups.
                    var group = _timelineEntityFactory.Create<Group>(timeline);
                    var activities = calendarItems.Select(calendarItem =>
                    {
                        var activity = _timelineEntityFactory.Create<Activity>(timeline);
                        activity.Group = group;
                        activity.StartTime = calendarItem.StartTime;
                        activity.EndTime = calendarItem.EndTime;
                        activity.Description = calendarItem.Subject;
                        return activity;
                    }).ToArray();

                    // The day view gets no folders, only the activities, and the last argument is
                    // null.
                    activitiesByTimeline[timeline] = new DayViewLoadResult(activities, new Folder[0], null);
                }
                onLoadComplete(activitiesByTimeline, null);
            }
            catch (Exception e)
            {
                // A failed fetch is reported for every requested timeline, with a null result.
                onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
            }
        });
    }
}
