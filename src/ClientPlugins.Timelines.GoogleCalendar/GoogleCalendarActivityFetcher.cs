/*
 * Lazily yields calendar activities for a timeline over a range of day numbers, newest day first
 * and, within each day, by descending end time. For each day it asks the importer for events
 * between that day's start and end, moved by the configured day-start shift. The group and
 * activity factories it passes make the importer create entities bound to the given timeline. The
 * timeline must be a GoogleCalendarTimeline, or the cast throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Finkit.ManicTime.Shared.Time;
using ManicTime.GoogleCalendar;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarActivityFetcher : IActivityFetcher
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;
        private readonly GlobalAppSettings globalAppSettings;

        public GoogleCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter, GlobalAppSettings globalAppSettings)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
            this.globalAppSettings = globalAppSettings;
        }

        public IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query,
            DefaultNodeBehavior defaultNodeBehavior)
        {
            // Read once, when enumeration first advances, so every day in one pass uses the same
            // shift.
            DayStartShift dayStartShift = globalAppSettings.GetSnapshot().GetDayStartShift();

            // Inclusive and descending: start 5 and end 7 gives days 7, 6, 5; if start is after
            // end, nothing is yielded.
            for (int iDate = endDate; iDate >= startDate; iDate--)
            {
                // Being inside an iterator, each day's import runs only when the consumer moves
                // past the previous day's events.
                Activity[] events =
                    googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)timeline).TimelineKey,
                        () => timelineEntityFactory.Create<Group>(timeline),
                        () => timelineEntityFactory.Create<Activity>(timeline),
                        ((GoogleCalendarTimeline)timeline).CalendarsToShow,
                        iDate.AsStartDateTime((TimeSpan)dayStartShift),
                        iDate.AsEndDateTime((TimeSpan)dayStartShift));

                // Sorting is per day only, so overall order is day descending, then end time
                // descending.
                foreach (Activity element in from t in events orderby t.EndTime descending select t)
                    yield return element;
            }
        }
    }
}
