/*
 * Keeps a Google Calendar timeline's two settings, a group color and the calendars to show, in the
 * base Timeline's Properties dictionary, each under its own property name as the key.
 */
using Finkit.ManicTime.Plugins.Timelines;
using System;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarTimeline : Timeline
    {
        public int GroupColor
        {
            get => GetPropertyValueOrDefault<int>(nameof(GroupColor));
            // Writing through the indexer adds or replaces the entry under the same key the getter
            // reads.
            set => Properties[nameof(GroupColor)] = value;
        }

        public string[] CalendarsToShow
        {
            get => GetPropertyValueOrDefault<string[]>(nameof(CalendarsToShow));
            set => Properties[nameof(CalendarsToShow)] = value;
        }

        public GoogleCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
            : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
        {
        }
    }
}
