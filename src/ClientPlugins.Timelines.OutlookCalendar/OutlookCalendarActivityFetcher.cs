/*
 * Enumerates a timeline's calendar events lazily, one day at a time, from endDate back to
 * startDate. For each day it turns the day number and the day-start shift into a local time
 * window. It then asks OutlookCalendarImporter for that window's events, passing factories that
 * create groups and activities bound to the timeline.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarActivityFetcher : IActivityFetcher
	{
		readonly ITimelineEntityFactory timelineEntityFactory;
		readonly GlobalAppSettings globalAppSettings;

		public OutlookCalendarActivityFetcher(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.globalAppSettings = globalAppSettings;
		}

		public IEnumerable<Finkit.ManicTime.Plugins.Activities.Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior)
		{
			// The shift is read once per enumeration, so a settings change made while the sequence
			// is being consumed is not picked up.
			var dayStartShift = this.globalAppSettings.GetSnapshot().GetDayStartShift();
			// If endDate is below startDate the loop never runs and nothing is yielded.
			for (var day = endDate; day >= startDate; day--)
			{
				var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

				var events = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => this.timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => this.timelineEntityFactory.Create<Finkit.ManicTime.Plugins.Activities.Activity>(outlookCalendarTimeline),
					WindowsDayStartShiftHelper.AsStartDateTime(day, (TimeSpan)dayStartShift), WindowsDayStartShiftHelper.AsEndDateTime(day, (TimeSpan)dayStartShift), (TimeSpan)dayStartShift);
				// Within a day, events come out latest end time first, which matches the backward
				// order of the days.
				foreach (var @event in events.OrderByDescending(a => a.EndTime))
				{
					yield return @event;
				}
			}
		}
	}
}
