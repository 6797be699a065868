/*
 * Loads calendar events for the day view on a background work item. The callback is invoked once
 * per timeline with a single-entry dictionary, so results arrive timeline by timeline. Each
 * success carries the importer's events for the whole from/to range and no folders. BeginLoad
 * returns at once, and the callback runs on the worker thread, not the caller's.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Helpers;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarDayViewLoader : IDayViewLoader
    {
        private readonly ITimelineEntityFactory timelineEntityFactory;
        private readonly GoogleCalendarImporter googleCalendarImporter;

        public GoogleCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory,
            GoogleCalendarImporter googleCalendarImporter)
        {
            this.timelineEntityFactory = timelineEntityFactory;
            this.googleCalendarImporter = googleCalendarImporter;
        }

        public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime,
            DateTime toLocalTime, Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
        {
            ThreadHelper.QueueUserWorkItem(() =>
            {
                try
                {
                    foreach (Timeline timeline in timelinesWithTimestamps.Keys)
                    {
                        // A failure here is reported for this timeline alone, and the loop goes on
                        // with the remaining timelines.
                        try
                        {
                            // Importer arguments come from the lambda parameter a, while the
                            // factories capture the loop variable timeline; with one key they are
                            // the same object. An exception thrown by the callback itself is
                            // caught below, so this timeline is then reported a second time with
                            // that error.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a,
                                a => new DayViewLoadResult(googleCalendarImporter.GetEvents(((GoogleCalendarTimeline)a).TimelineKey,
                                        () => timelineEntityFactory.Create<Group>(timeline),
                                        () => timelineEntityFactory.Create<Activity>(timeline),
                                        ((GoogleCalendarTimeline)a).CalendarsToShow,
                                        fromLocalTime, toLocalTime),
                                    new Folder[0],
                                    null)), null);
                        }
                        catch (Exception e)
                        {
                            // The failed timeline maps to a null result alongside the exception.
                            onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Reached only if something escapes the inner handler, such as the callback
                    // throwing from the inner catch. Every timeline is then reported as null with
                    // the error, including any already delivered.
                    onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
                }
            });
        }
    }
}
