/*
 * Reads appointments from chosen Outlook calendars over COM and turns them into timeline
 * activities, and also lists the calendar folders a user can pick from. GetEvents attaches to a
 * running Outlook or starts one, and turns the Outlook categories into groups. It then walks each
 * calendar's items, filtered to the requested range, and builds one Activity per included item,
 * grouped by first category or by subject. GetAllCalendarFolders starts Outlook and passes the
 * top-level folder collection to AddSubfolderForCalendar, which recurses and collects calendar
 * folders under slash-joined paths. Folders, item collections and items are released with
 * Marshal.ReleaseComObject as each step finishes with them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;
using System.Linq;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Win32.COM;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.Reporting.ActivityReport;

namespace ClientPlugins.Timelines.OutlookCalendar
{
    public static class OutlookCalendarImporter
    {
        /// <summary>
        /// One OutlookGroups list is shared across all calendars, and its default group is replaced
        /// for each calendar. So an item whose category matches no group falls back to the group of
        /// the calendar it came from. Activities and groups come from the caller's factories and
        /// are only filled in here.
        /// </summary>
        public static Activity[] GetEvents(List<OutlookCalendar> outlookCalendars, bool useCategories, Func<Group> getNewGroup, Func<Activity> getNewActivity, DateTime from, DateTime to, TimeSpan dayStartShift)
        {
            dynamic outlookApplication = null;
            try
            {
                try
                {
                    try
                    {
                        // Attaches to an Outlook instance that is already running. A COMException
                        // from this call, or from the retry below, is handled by the outer catch.
                        outlookApplication = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                    catch (FileNotFoundException e)
                    {
                        // Only a FileNotFoundException with this path message is logged and
                        // retried once. Any other one is rethrown to the caller.
                        if (!e.Message.Contains("Could not find a part of the path"))
                            throw;
                        ApplicationLog.WriteError(e);
                        outlookApplication = MarshalEx.GetActiveObject("Outlook.Application");
                    }
                }
                catch (COMException ex)
                {
                    ApplicationLog.WriteError(ex);
                    // When no running instance can be obtained, a new Outlook instance is created
                    // from its ProgID.
                    outlookApplication = Activator.CreateInstance(Type.GetTypeFromProgID("Outlook.Application"));
                }

                dynamic session = outlookApplication.Session;
                var results = new List<Activity>();
                var groups = new OutlookGroups();
                dynamic outlookNameSpace = outlookApplication.GetNamespace("MAPI");

                // A COMException while reading categories is swallowed. No category groups are
                // added then, so every category lookup falls back to the calendar's default group.
                try
                {
                    var categories = outlookNameSpace.Categories;
                    foreach (dynamic category in categories)
                    {
                        var group = getNewGroup();
                        group.DisplayName = category.Name;
                        group.DisplayKey = group.DisplayName;
                        // MapOutlookColorToColor throws ArgumentOutOfRangeException for colors
                        // outside 0–25. That is not a COMException, so it escapes GetEvents.
                        group.Color = OutlookGroups.MapOutlookColorToColor(category.Color);
                        group.SourceId = category.Name;
                        groups.Add(group);
                    }
                    Marshal.ReleaseComObject(categories);
                }
                catch (COMException)
                {
                }

                // Outlook restriction filter for items that overlap the range (start before its end,
                // end after its start); dates are written in the current culture's short "g" format.
                var filter = "[Start]<\"" + to.ToString("g") + "\" AND [End]>\"" + from.ToString("g") + "\"";
                foreach (var outlookCalendarSettings in outlookCalendars)
                {
                    dynamic calendar;
                    // A null id selects the profile's default calendar folder; otherwise the
                    // folder is looked up by its EntryID.
                    if (outlookCalendarSettings.OutlookCalendarId == null)
                    {
                        calendar = outlookNameSpace.GetDefaultFolder(9);//olFolderCalendar
                    }
                    else
                    {
                        calendar = session.GetFolderFromId(outlookCalendarSettings.OutlookCalendarId);
                    }

                    dynamic calendarItems = calendar.Items;

                    // Each calendar gets its own fallback group, named and colored from its
                    // settings. Its SourceId is the calendar id, which is null for the default
                    // calendar.
                    var defaultGroup = getNewGroup();
                    defaultGroup.Color = outlookCalendarSettings.Color;
                    defaultGroup.DisplayName = outlookCalendarSettings.Name;
                    defaultGroup.DisplayKey = defaultGroup.DisplayName;
                    defaultGroup.SourceId = outlookCalendarSettings.OutlookCalendarId;
                    groups.SetDefaultGroup(defaultGroup);

                    // The items are sorted by Start and IncludeRecurrences is set before Restrict.
                    // The restricted set then yields the single occurrences of recurring
                    // appointments in start order.
                    calendarItems.Sort("[Start]", false);
                    calendarItems.IncludeRecurrences = true;
                    dynamic restrictedItems = calendarItems.Restrict(filter);
                    dynamic item = restrictedItems.GetFirst();
                    // Keyed by lower-cased subject and rebuilt per calendar. "Standup" and
                    // "standup" share the first-seen group and its display name, but the same
                    // subject in two calendars gives two separate groups.
                    var groupsByName = new Dictionary<string, Group>();
                    // GetFirst and GetNext return null once the restricted collection is
                    // exhausted.
                    while (item != null)
                    {
                        DateTime start = item.Start;
                        DateTime end = item.End;
                        bool isAllDayEvent = item.AllDayEvent;

                        // All-day events are kept only when their unshifted start is not after the
                        // shifted start of the range and their end is after it, so the day before's
                        // event ending at midnight is not; timed events must overlap the range (start
                        // before its end, end after its start) and have a positive length.
                        var isIncluded = isAllDayEvent
                                             ? DateTimeHelper.FromUnshiftedDateTime(start) <= from.AsStartDate(dayStartShift) && DateTimeHelper.FromUnshiftedDateTime(end) > from.AsStartDate(dayStartShift)
                                             : start < to && end > from && start < end;

                        if (isIncluded)
                        {
                            string displayName = item.Subject.ToString();
                            string description = item.Body.ToString();
                            string location = item.Location.ToString();
                            string sourceId = item.EntryID.ToString();
                            string meetingOrganizer = item.Organizer.ToString();

                            var activity = getNewActivity();
                            activity.SourceId = sourceId;
                            // Example: subject "Review" with location "Room 2" gives "Review (Room
                            // 2)"; an empty location leaves just "Review".
                            activity.DisplayName = displayName + (string.IsNullOrEmpty(location) ? "" : " (" + location + ")");
                            string categoryString = item.Categories.ToString();
                            if (useCategories)
                            {
                                // Only the first entry of the semicolon-separated category list
                                // decides the group, as resolved by OutlookGroups.GetGroup.
                                activity.Group = groups.GetGroup(categoryString);
                            }
                            else
                            {
                                var name = displayName;
                                if (!groupsByName.ContainsKey(name.ToLower()))
                                {
                                    var newGroup = getNewGroup();
                                    newGroup.DisplayName = name;
                                    newGroup.DisplayKey = newGroup.DisplayName;
                                    newGroup.Color = RandomColorGenerator.GetRandomColor(name);
                                    newGroup.SourceId = name;
                                    groupsByName.Add(name.ToLower(), newGroup);
                                }
                                activity.Group = groupsByName[name.ToLower()];
                            }
                            // Both texts present gives "Description: " plus the body, a newline,
                            // then the organizer. Body only gives "Description: " plus the body.
                            // Organizer only gives just the organizer, and neither gives an empty
                            // string.
                            var activityDescription = !string.IsNullOrEmpty(description) || !string.IsNullOrEmpty(meetingOrganizer)
                                                      ? (!string.IsNullOrEmpty(description)
                                                             ? (!string.IsNullOrEmpty(meetingOrganizer)
                                                                    ? "Description: " + description + Environment.NewLine + meetingOrganizer
                                                                    : "Description: " + description)
                                                             : meetingOrganizer)
                                                      : "";
                            activity.TooltipDescription = activityDescription;
                            activity.DetailsDescription = ActivityReportActivityDisplayExtensions.GetPluginDetailsDescription(activity.DisplayName, activityDescription);
                            activity.TooltipDescription = ActivityReportActivityDisplayExtensions.GetPluginTooltipDescription(activity.DisplayName, activityDescription);
                            // An included all-day event covers the whole requested range rather
                            // than its own dates, and is marked not active.
                            if (isAllDayEvent)
                            {
                                activity.StartTime = from;
                                activity.EndTime = to;
                                activity.IsActive = false;
                            }
                            else
                            {
                                // Timed events are clipped to the range. Example: with a range of
                                // 09:00–17:00, an item from 08:30–10:00 becomes 09:00–10:00.
                                activity.StartTime = (from > start ? from : start);
                                activity.EndTime = (to < end ? to : end);
                            }

                            results.Add(activity);
                        }
                        // Each item is released before moving to the next, so no COM reference is
                        // held per item across the loop.
                        Marshal.ReleaseComObject(item);
                        item = restrictedItems.GetNext();
                    }
                    Marshal.ReleaseComObject(restrictedItems);
                    Marshal.ReleaseComObject(calendarItems);
                    Marshal.ReleaseComObject(calendar);
                }
                Marshal.ReleaseComObject(outlookNameSpace);
                Marshal.ReleaseComObject(session);

                return results.ToArray();
            }
            finally
            {
                // Runs on both return and exception. It is skipped only when no Outlook instance
                // was obtained.
                if (outlookApplication != null)
                {
                    Marshal.ReleaseComObject(outlookApplication);
                }
            }
        }

        /// <summary>
        /// Always starts Outlook through Activator rather than attaching to a running instance.
        /// Each result pairs a slash-joined folder path with the folder's EntryID.
        /// </summary>
        public static List<OutlookCalendarFolder> GetAllCalendarFolders()
        {
            // First, verify that Outlook is actually installed and registered
            Type outlookType = Type.GetTypeFromProgID("Outlook.Application");
            if (outlookType == null)
            {
                // A null type means the Outlook ProgID is not registered, so nothing could be
                // created.
                throw new InvalidOperationException("Microsoft Outlook is not properly installed or registered on this system.");
            }

            dynamic outlookApplication = Activator.CreateInstance(outlookType);

            try
            {               
                dynamic nameSpace = outlookApplication.Session;
                dynamic folders = nameSpace.Folders;
                var calendarFolders = new List<OutlookCalendarFolder>();
                // Starts the walk at the store roots with an empty parent path and level 0.
                AddSubfolderForCalendar(calendarFolders, "", folders);
                Marshal.ReleaseComObject(nameSpace);
                Marshal.ReleaseComObject(folders);
                return calendarFolders;
            }
            finally
            {
                Marshal.ReleaseComObject(outlookApplication);
            }
        }

        /// <summary>
        /// A folder's subfolders are visited when the folder is a calendar or sits at level 0 or 1.
        /// Example: in Mailbox/Inbox/Projects, Projects is at level 2 and not a calendar, so its
        /// subfolders are skipped. A calendar at any depth is still searched for nested calendars.
        /// </summary>
        private static void AddSubfolderForCalendar(List<OutlookCalendarFolder> calendarFolders, string parentFolder,
                                                    dynamic folders, int level = 0)
        {
            dynamic folder = folders.GetFirst();
            while (folder != null)
            {
                try
                {
                    var defaultItemType = folder.DefaultItemType;
                    dynamic folderName = folder.Name;
                    if (defaultItemType == 1) //olAppointmentItem
                    {
                        // The path joins ancestor names with "/", so a nested calendar yields
                        // something like "Mailbox/Calendar/Team".
                        var folderPath = string.IsNullOrEmpty(parentFolder) ? folderName.ToString() : parentFolder + "/" + (folderName == null ? null : folderName.ToString());
                        dynamic folderId = folder.EntryID;
                        calendarFolders.Add(new OutlookCalendarFolder {Name =  folderPath, Id = folderId.ToString()});
                    }
                    dynamic subfolders = folder.Folders;
                    if (defaultItemType == 1 || level <= 1)
                    {
                        AddSubfolderForCalendar(calendarFolders, string.IsNullOrEmpty(parentFolder) ? folderName.ToString() : parentFolder + "/" + (folderName == null ? null : folderName.ToString()), subfolders, level + 1);
                    }

                    Marshal.ReleaseComObject(subfolders);
                }
                catch(Exception ex)
                {
                    // A failure on one folder is logged, and the walk goes on with its siblings.
                    ApplicationLog.WriteError(ex);
                }
                finally
                {
                    // The folder is released and the next sibling fetched here, so the loop
                    // advances even after a caught error.
                    Marshal.ReleaseComObject(folder);
                    folder = folders.GetNext();
                }
            }
        }
    }
}
