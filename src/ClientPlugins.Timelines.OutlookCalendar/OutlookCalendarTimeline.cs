/*
 * A timeline that keeps its calendar list and its category flag in the base Properties dictionary,
 * keyed by property name.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.OutlookCalendar;

public class OutlookCalendarTimeline : Timeline {
    public List<OutlookCalendar> OutlookCalendars {
        // When no value is stored, the getter saves a new empty list and returns it, so callers
        // can add to it directly.
        get => GetPropertyValueOrDefault<List<OutlookCalendar>>(nameof(OutlookCalendars)) ?? (OutlookCalendars = new List<OutlookCalendar>());
        set => Properties[nameof(OutlookCalendars)] = value;
    }

    public bool UseCategories {
        // When no value is stored, the setting defaults to true and that default is written back.
        get => GetPropertyValueOrDefault<bool?>(nameof(UseCategories)) ?? (UseCategories = true);
        set => Properties[nameof(UseCategories)] = value;
    }

    public OutlookCalendarTimeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName) {
    }
}
