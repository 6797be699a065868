/*
 * Loads calendar events for the day view on a worker thread and reports them through a callback.
 * Each timeline is imported on its own over the same local time range. Each one gets its own
 * onLoadComplete call with a one-entry dictionary, holding either the events or a null result plus
 * the exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.OutlookCalendar
{
	public class OutlookCalendarDayViewLoader : IDayViewLoader
	{
		readonly ITimelineEntityFactory timelineEntityFactory;
		readonly GlobalAppSettings globalAppSettings;

		public OutlookCalendarDayViewLoader(ITimelineEntityFactory timelineEntityFactory, GlobalAppSettings globalAppSettings)
		{
			this.timelineEntityFactory = timelineEntityFactory;
			this.globalAppSettings = globalAppSettings;
		}

		public void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
			Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete)
		{
			// The work is queued, so BeginLoad returns at once and onLoadComplete runs on the
			// worker thread, not the caller's.
			ThreadHelper.QueueUserWorkItem(() =>
			{
				try
				{
					foreach (var timeline in timelinesWithTimestamps.Keys)
					{
						// A failure here is logged and reported for this timeline only, and the
						// loop goes on with the next one.
						try
						{
							var outlookCalendarTimeline = (OutlookCalendarTimeline)timeline;

							var events = OutlookCalendarImporter.GetEvents(outlookCalendarTimeline.OutlookCalendars, outlookCalendarTimeline.UseCategories, () => this.timelineEntityFactory.Create<Group>(outlookCalendarTimeline), () => this.timelineEntityFactory.Create<Activity>(outlookCalendarTimeline),
								fromLocalTime, toLocalTime, (TimeSpan)this.globalAppSettings.GetSnapshot().GetDayStartShift());

							// The day view gets no folders from this loader, only the imported
							// events.
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => new DayViewLoadResult(events, new Folder[] { }, null)), null);
						}
						catch (Exception e)
						{
							ApplicationLog.WriteError(e);
							onLoadComplete(new[] { timeline }.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
						}
					}
				}
				catch (Exception e)
				{
					// Handles exceptions the inner handler lets through, such as one thrown by its
					// own callback, and reports every timeline key with a null result in a single
					// call.
					ApplicationLog.WriteError(e);
					onLoadComplete(timelinesWithTimestamps.Keys.ToDictionary(a => a, a => (DayViewLoadResult)null), e);
				}
			});
		}
	}
}
