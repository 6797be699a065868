/*
 * Turns Exchange calendar items for one time range into ManicTime activities, reading either
 * through a legacy web-service login or through an Office 365 access token. Both paths fetch items
 * from a range widened by a day on each side. They then drop all-day items that do not start at
 * the shifted day start, and timed items that fall outside the range. Each kept item becomes an
 * activity named from its subject, location and categories. Legacy items share one fixed group,
 * while Office 365 items get a group per calendar. All-day items span the whole range and are
 * marked inactive.
 */
using ClientPlugins.Timelines.ExchangeCalendar.LegacyApi;
using Exchange365WS;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public static class ExchangeCalendarImporter
{
	/// <summary>
	/// Entry point: stored username and password properties take precedence over an access token,
	/// and a timeline with neither throws. The password property is stored encrypted and passed
	/// through decryptPassword before use.
	/// </summary>
	public static Activity[] GetEvents(ExchangeCalendarTimeline timeline, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, Office365CalendarService office365CalenderService, Func<string, string> decryptPassword, TimeSpan dayStartShift)
	{
		if (timeline.Properties.TryGetValue("username", out var userNameValue) && timeline.Properties.TryGetValue("password", out var passwordValue))
		{
			// The range is widened by one day on each side here; the builders below drop items
			// that do not belong to the requested range.
			IEnumerable<CalendarItemType> calendarItems = ExchangeCalendarService.GetCalendarItems((string)userNameValue, decryptPassword((string)passwordValue), from.AddDays(-1.0), to.AddDays(1.0));
			return ConstructOldStyleExchangeActivities(getNewActivity, getNewGroup, calendarItems.ToArray(), from, to, dayStartShift);
		}
		if (timeline.AccessToken != null)
		{
			// The calendar fetch is started before the time zone lookup and read only afterwards,
			// so both requests can overlap; both block the caller through Result.
			ValueTask<CalendarWithItems[]> calendarsTask = office365CalenderService.GetSelectedCalendarsWithItems(from.AddDays(-1.0), to.AddDays(1.0), timeline).ToArrayAsync();
			Office365TimeZone timezoneSetting = office365CalenderService.GetTimezoneSetting(timeline).Result;
			CalendarWithItems[] calendarsWithItems = calendarsTask.Result;
			// With no selected calendars, each fetched calendar gets a group that uses the shared
			// All calendars name instead of its own name.
			return ConstructNewStyleExchangeActivities(getNewActivity, getNewGroup, calendarsWithItems, from, to, dayStartShift, timezoneSetting, timeline.SelectedCalendars.IsNullOrEmpty());
		}
		throw new Exception("Unknown settings");
	}

	private static Activity[] ConstructNewStyleExchangeActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarWithItems[] calendarsWithItems, DateTime from, DateTime to, TimeSpan dayStartShift, Office365TimeZone timeZoneSetting, bool allCalendars)
	{
		// Item times are converted into the mailbox's own time zone; FindSystemTimeZoneById throws
		// if that id is not known on this machine.
		TimeZoneInfo destinationTimeZone = TimeZoneInfo.FindSystemTimeZoneById(timeZoneSetting.TimeZone);
		List<Activity> list = new List<Activity>();
		foreach (CalendarWithItems calendarWithItems in calendarsWithItems)
		{
			// A fresh group is created for every calendar, so activities of one calendar share a
			// group object.
			Group group = ((!allCalendars) ? GetCalendarGroup(getNewGroup(), calendarWithItems.Calendar.Name, calendarWithItems.Calendar.Color) : MakeAllCalendarGroup(getNewGroup()));
			foreach (CalendarItem calendarItem in calendarWithItems.Items)
			{
				// An all-day item is kept only when its start equals the shifted start of the
				// range, so all-day items from the widened neighbouring days are not shown.
				if (calendarItem.IsAllDay && from.GetShiftedTime(dayStartShift) != calendarItem.Start.DateTime)
				{
					continue;
				}
				// Times are computed against the shifted range; for a timed item a null result
				// means it is skipped.
				Office365CalendarItemStartEnd times = CalendarItemService.GetTimes(calendarItem, destinationTimeZone, from.GetShiftedTime(dayStartShift), to.GetShiftedTime(dayStartShift));
				if (!calendarItem.IsAllDay && times == null)
				{
					continue;
				}
				Activity activity = getNewActivity();
				activity.SourceId = calendarItem.Id;
				string subject = calendarItem.Subject;
				Location location = calendarItem.Location;
				// For example, subject "Standup", location "Room 1" and category "Work" give
				// "Standup(Room 1), [Work]". The comma stands only between a location and categories.
				bool hasLocation = location != null && !string.IsNullOrEmpty(location.DisplayName);
				bool hasCategories = calendarItem.Categories != null && calendarItem.Categories.Count > 0;
				activity.DisplayName = subject + (hasLocation ? ("(" + calendarItem.Location.DisplayName + ")") : "") + (hasLocation && hasCategories ? ", " : "") + (hasCategories ? ("[" + string.Join(", ", calendarItem.Categories) + "]") : "");
				activity.Group = group;
				activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, subject);
				activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, subject);
				// An all-day item covers the whole requested range and is inactive, so it appears
				// without counting as tracked time.
				if (calendarItem.IsAllDay)
				{
					activity.StartTime = from;
					activity.EndTime = to;
					activity.IsActive = false;
				}
				else
				{
					activity.StartTime = times.StartTime;
					activity.EndTime = times.EndTime;
				}
				list.Add(activity);
			}
		}
		return list.ToArray();
	}

	/// <summary>
	/// Gives the group a fixed name, display key and source id, with the same default colour the
	/// other builders use.
	/// </summary>
	private static Group MakeAllCalendarGroup(this Group group)
	{
		group.DisplayName = "All calendars";
		group.DisplayKey = group.DisplayName;
		group.Color = ColorHelper.RgbValuesToColor(166, 1, 27);
		group.SourceId = "All calendars";
		return group;
	}

	private static Group GetCalendarGroup(this Group group, string calendarName, string color)
	{
		group.DisplayName = calendarName;
		group.DisplayKey = group.DisplayName;
		// A calendar without a colour falls back to the shared default colour.
		group.Color = ((color != null) ? ColorHelper.ToRgb(color) : ColorHelper.RgbValuesToColor(166, 1, 27));
		// The calendar name is the source id, so two calendars with the same name get the same id.
		group.SourceId = calendarName;
		return group;
	}

	private static Activity[] ConstructOldStyleExchangeActivities(Func<Activity> getNewActivity, Func<Group> getNewGroup, CalendarItemType[] events, DateTime from, DateTime to, TimeSpan dayStartShift)
	{
		// All legacy items go into this single fixed group.
		Group group = getNewGroup();
		group.SourceId = "Exchange365WS";
		group.DisplayName = "Exchange365WS";
		group.DisplayKey = group.DisplayName;
		group.Color = ColorHelper.RgbValuesToColor(166, 1, 27);
		List<Activity> list = new List<Activity>();
		foreach (CalendarItemType calendarItemType in events)
		{
			// Legacy times are converted with ToLocalTime, so they use this machine's time zone,
			// not the mailbox's.
			if (calendarItemType.IsAllDayEvent && from.GetShiftedTime(dayStartShift) != calendarItemType.Start.ToLocalTime())
			{
				continue;
			}
			// As in the new-style builder, a timed item of the widened window that does not overlap
			// the day is skipped.
			if (!calendarItemType.IsAllDayEvent && (calendarItemType.End.ToLocalTime() <= from || calendarItemType.Start.ToLocalTime() >= to))
			{
				continue;
			}
			Activity activity = getNewActivity();
			activity.SourceId = calendarItemType.ItemId.Id;
			string subject = calendarItemType.Subject;
			string locationText = (string.IsNullOrEmpty(calendarItemType.Location) ? "" : ("(" + calendarItemType.Location + ")"));
			string categoriesText;
			if (calendarItemType.Categories == null || calendarItemType.Categories.Length == 0)
			{
				categoriesText = "";
			}
			else
			{
				categoriesText = "[" + string.Join(", ", calendarItemType.Categories) + "]";
			}
			// Unlike the new-style builder, no comma separates location and categories: "Standup",
			// "Room 1" and "Work" give "Standup(Room 1)[Work]".
			activity.DisplayName = $"{subject}{locationText}{categoriesText}";
			activity.Group = group;
			activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, subject);
			activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, subject);
			if (calendarItemType.IsAllDayEvent)
			{
				activity.StartTime = from;
				activity.EndTime = to;
				activity.IsActive = false;
			}
			else
			{
				DateTime start = calendarItemType.Start.ToLocalTime();
				DateTime end = calendarItemType.End.ToLocalTime();
				// Timed items are clipped to the range: an item from 8:00 to 10:00 with from at
				// 9:00 becomes 9:00 to 10:00.
				activity.StartTime = ((from > start) ? from : start);
				activity.EndTime = ((to < end) ? to : end);
			}
			list.Add(activity);
		}
		return list.ToArray();
	}
}
