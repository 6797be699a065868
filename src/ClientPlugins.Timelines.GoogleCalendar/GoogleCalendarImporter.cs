/*
 * Turns Google Calendar events into timeline activities for a requested range. For each calendar
 * group the service returns, it creates one group through the supplied factory and converts that
 * calendar's events into activities linked to it. Timed events are kept only if they overlap the
 * range, compared after converting times with the configured day-start shift, and their start and
 * end are clamped to the range. All-day events are kept without a range check and stretched to
 * cover the whole range. The service call is awaited synchronously, so the caller blocks until
 * every calendar has been fetched.
 */
using System;
using ManicTime.GoogleCalendar;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;


namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarImporter
{
    private readonly GoogleCalendarService _googleCalendarService;
    private readonly GlobalAppSettings _globalAppSettings;

    public GoogleCalendarImporter(GoogleCalendarService googleCalendarService, GlobalAppSettings globalAppSettings)
    {
        _googleCalendarService = googleCalendarService;
        _globalAppSettings = globalAppSettings;
    }

    public Activity[] GetEvents(string timelineKey, Func<Group> createGroup, Func<Activity> createActivity, string[] calendarIds, DateTime from, DateTime to)
    {
        // Result blocks until the service task finishes; a failed fetch surfaces here as an
        // AggregateException instead of an empty result.
        return _googleCalendarService.GetCalendarEvents(timelineKey, from, to, calendarIds).Result
            .SelectMany(calendarEventGroup =>
            {
                var group = createGroup();
                group.SourceId = calendarEventGroup.Id;
                group.DisplayName = calendarEventGroup.Title;
                group.DisplayKey = group.DisplayName;
                group.Color = calendarEventGroup.Color;
                // A fresh settings snapshot is read once per calendar group, and its day-start
                // shift converts both range bounds for the overlap test.
                var shift = _globalAppSettings.GetSnapshot().GetDayStartShift();
                return calendarEventGroup.CalendarEvents
                    .Where(a =>
                    {
                        // All-day events bypass the overlap test, so every all-day event the
                        // service returns for this calendar becomes an activity.
                        if (a.IsAllDay)
                        {
                            return true;
                        }

                        var eventStartTime = a.StartTime;
                        // An event that ends after the day start and starts before the day end
                        // overlaps the day, so one running into it from the day before is kept too;
                        // one starting at the day end belongs to the next day.
                        var isBetweenSelectedDates = (a.EndTime.DateTime.FromUnshiftedDateTime() > from.AsStartDate(shift)) && 
                                                     (eventStartTime.DateTime.FromUnshiftedDateTime() < to.AsStartDate(shift));
                        return isBetweenSelectedDates;
                    })
                    .Select(a =>
                    {
                        var activity = createActivity();
                        // Prefixing with the calendar's source id keeps source ids distinct when
                        // the same event id appears in two calendars.
                        activity.SourceId = group.SourceId + "-" + a.Id;
                        // For example, summary "Standup" with location "Room 2" gives "Standup
                        // (Room 2)"; a null or empty location leaves just "Standup".
                        activity.DisplayName = a.Summary + (string.IsNullOrEmpty(a.Location) ? "" : $" ({a.Location})");
                        var description = a.Description;
                        activity.DetailsDescription = activity.DisplayName.GetPluginDetailsDescription(description);
                        activity.TooltipDescription = activity.DisplayName.GetPluginTooltipDescription(description);
                        if (a.IsAllDay)
                        {
                            activity.StartTime = from;
                            activity.EndTime = to;
                        }
                        else
                        {
                            // Clamping compares the event times with from and to as given, without
                            // the day-start shift used in the filter: an event from 08:00 to 10:00
                            // with from at 09:00 starts at 09:00.
                            if (from > a.StartTime.DateTime)
                            {
                                activity.StartTime = from;
                            }
                            else
                            {
                                activity.StartTime = a.StartTime;
                            }

                            if (to < a.EndTime.DateTime)
                            {
                                activity.EndTime = to;
                            }
                            else
                            {
                                activity.EndTime = a.EndTime;
                            }
                        }
                        activity.IsActive = true;
                        // Every activity from one calendar references the single group instance
                        // created above for that calendar.
                        activity.Group = group;
                        return activity;
                    });
            })
            .ToArray();
    }
}
