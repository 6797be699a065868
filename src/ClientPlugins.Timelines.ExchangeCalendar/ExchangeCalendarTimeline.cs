/*
 * Defines a timeline whose settings all live in the base Timeline's Properties dictionary. Each
 * setter writes under the property's own name, and each getter reads that key back through
 * GetPropertyValueOrDefault. Renaming a property therefore changes its key, and values saved under
 * the old name are no longer read.
 */
using System;
using Finkit.ManicTime.Plugins.Timelines;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarTimeline : Timeline
{
    public int Color
    {
        get => GetPropertyValueOrDefault<int>(nameof(Color));
        set => Properties[nameof(Color)] = value;
    }

    public string? AccessToken
    {
        get => GetPropertyValueOrDefault<string?>(nameof(AccessToken));
        set => Properties[nameof(AccessToken)] = value;
    }

    /// <summary>
    /// Holds the token cache as an int array, with SerializedTokenCacheFormat naming how it was
    /// serialized; Office365Authentication labels its output MsalV3.
    /// </summary>
    public int[]? SerializedTokenCache
    {
        get => GetPropertyValueOrDefault<int[]?>(nameof(SerializedTokenCache));
        set => Properties[nameof(SerializedTokenCache)] = value;
    }

    /// <summary>
    /// Kept as a string, so callers parse it themselves.
    /// </summary>
    public string? ValidUntilUtc
    {
        get => GetPropertyValueOrDefault<string?>(nameof(ValidUntilUtc));
        set => Properties[nameof(ValidUntilUtc)] = value;
    }

    public string? SerializedTokenCacheFormat
    {
        get => GetPropertyValueOrDefault<string?>(nameof(SerializedTokenCacheFormat));
        set => Properties[nameof(SerializedTokenCacheFormat)] = value;
    }

    public string? ExchangeCalendarId
    {
        get => GetPropertyValueOrDefault<string?>(nameof(ExchangeCalendarId));
        set => Properties[nameof(ExchangeCalendarId)] = value;
    }

    public string[]? SelectedCalendars
    {
        get => GetPropertyValueOrDefault<string[]?>(nameof(SelectedCalendars));
        set => Properties[nameof(SelectedCalendars)] = value;
    }

    /// <summary>
    /// Only forwards to the base constructor, because all state is held in Properties.
    /// </summary>
    public ExchangeCalendarTimeline(
        TimelineType timelineType,
        string typeName,
        string genericTypeName,
        Func<Timeline, string> getDefaultDisplayName) : base(timelineType, typeName, genericTypeName, getDefaultDisplayName)
    {
    }
}
