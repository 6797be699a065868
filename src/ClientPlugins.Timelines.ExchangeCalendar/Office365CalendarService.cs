/*
 * Reads calendars, calendar items and the calendar time zone setting through DataAccessApi, using
 * the access token from the shared credentials object. Every public fetch first calls
 * EnsureAuthenticatedAsync, which re-authenticates when the token is near expiry. If a timeline
 * was passed, it then copies the renewed credentials into that timeline and saves it through the
 * messaging client. GetCalenderEntries builds on GetSelectedCalendarsWithItems, turning each item
 * into a local-time entry.
 */
using System.Runtime.CompilerServices;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Client.Timelines.Messaging;
using ManicTime.Office365Calendar;
using ManicTime.Office365Calendar.Models;
using Finkit.ManicTime.Client.Main.Logic;
namespace ClientPlugins.Timelines.ExchangeCalendar;

public class Office365CalendarService
{
    private readonly Office365Authentication _authentication;
    private readonly Office365Credentials _credentials;
    private readonly TimelinesMessageClient _messageClient;
    private readonly DataAccessApi _dataAccessApi;

    public Office365CalendarService(
        Office365Credentials globCredentials,
        Office365Authentication authentication,
        TimelinesMessageClient timelinesMessageClient,
        DataAccessApi dataAccessApi
    )
    {
        _credentials = globCredentials;
        _authentication = authentication;
        _messageClient = timelinesMessageClient;
        _dataAccessApi = dataAccessApi;
    }

    public async IAsyncEnumerable<CalendarWithItems> GetSelectedCalendarsWithItems(
        DateTime from,
        DateTime to,
        ExchangeCalendarTimeline? timeline = null
    )
    {
        await EnsureAuthenticatedAsync(timeline).ConfigureAwait(false);

        var calendars = await _dataAccessApi.GetCalendars(_credentials.AccessToken).ConfigureAwait(false);

        var selectedCalendarIds = timeline?.SelectedCalendars;
        // A timeline with a non-empty SelectedCalendars list keeps only calendars whose Id is in
        // it, and unmatched ids are ignored. With no timeline, or a null or empty list, only
        // calendars flagged IsDefault are kept.
        var selectedCalendars = !EnumerableHelper.IsNullOrEmpty(selectedCalendarIds)
            ? calendars.Where(calendar => selectedCalendarIds!.Contains(calendar.Id)).ToList()
            : calendars.Where(calendar => calendar.IsDefault).ToList();
        foreach (var calendar in selectedCalendars)
        {
            // Each calendar's items are fetched only when the consumer asks for the next element,
            // and are buffered into one array per calendar.
            yield return new CalendarWithItems(calendar, await _dataAccessApi.GetCalendarItemsForCalendar(_credentials.AccessToken, calendar.Id, from, to).ToArrayAsync());
        }
    }

    public async Task<Office365CalendarViewModelItem[]> GetCalendarViewModelItems()
    {
        var calendars = await this.GetCalendars().ConfigureAwait(false);
        // Every calendar starts unchecked, and a calendar with an empty Color gets the default
        // calendar color.
        return calendars.Select(calendar => new Office365CalendarViewModelItem()
        {
            Id = calendar.Id,
            Name = calendar.Name,
            IsChecked = false,
            CalendarColor = ClientColorHelper.FromArgb(calendar.Color.IsNullOrEmpty() ? Office365DefaultCalendarColor.Get() : ColorHelper.ToArgb(calendar.Color)),
        }).ToArray();
    }

    private async Task EnsureAuthenticatedAsync(ExchangeCalendarTimeline? timeline, CancellationToken cancellationToken = default)
    {
        // Renews unless the token stays valid for more than ten more minutes. For example, at
        // 12:00 a token valid until 12:05 is renewed, and one valid until 12:30 is not.
        if (_credentials.ValidUntilUtc < DateTime.UtcNow.AddMinutes(10))
        {
            // Without a serialized token cache there is nothing to refresh silently, so full
            // authentication is used instead.
            if (_credentials.SerializedTokenCache == null)
            {
                await _authentication.AuthenticateAsync(cancellationToken).ConfigureAwait(false);
            }
            else
            {
                await _authentication.RefreshTokenSilentlyAsync(false, cancellationToken).ConfigureAwait(false);
            }

            // Timeline credentials are only written after a renewal and only when a timeline was
            // given. Otherwise the shared credentials alone change.
            if (timeline != null)
            {
                UpdateTimelineCredentials(timeline);
            }
        }
    }

    private void UpdateTimelineCredentials(ExchangeCalendarTimeline timeline)
    {
        timeline.AccessToken = _credentials.AccessToken;
        timeline.ValidUntilUtc = _credentials.ValidUntilUtc.FormatIso8601();
        // Each element of the token cache is cast to int for storage on the timeline.
        timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(x => (int)x).ToArray();
        timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

        // Waits synchronously for the save and keeps the returned Timestamp on the timeline.
        timeline.Timestamp = _messageClient.SaveTimeline(timeline, CancellationToken.None).Result.Timestamp;
    }

    /// <summary>
    /// The items of the default calendars in from..to, with their times in local time, clipped to
    /// from..to.
    /// </summary>
    public async Task<Office365CalendarEntry[]> GetCalenderEntries(Office365Credentials credentials, DateTime from, DateTime to)
    {
        var entries = new List<Office365CalendarEntry>();
        // No timeline is passed, so only default calendars are read and no timeline is saved.
        await foreach (var calendar in GetSelectedCalendarsWithItems(from, to).ConfigureAwait(false))
        {
            foreach (var item in calendar.Items)
            {
                // Items for which GetTimes returns null are left out, and the rest keep their
                // times as returned for the local zone and range.
                if (CalendarItemService.GetTimes(item, TimeZoneInfo.Local, from, to) is { } times)
                {
                    entries.Add(new Office365CalendarEntry(item.Subject, times.StartTime, times.EndTime));
                }
            }
        }
        return entries.ToArray();
    }

    public async Task<Office365Calendar[]> GetCalendars(ExchangeCalendarTimeline? timeline = null)
    {
        await EnsureAuthenticatedAsync(timeline).ConfigureAwait(false);

        return await _dataAccessApi.GetCalendars(_credentials.AccessToken).ConfigureAwait(false);
    }

    public async Task<Office365TimeZone> GetTimezoneSetting(ExchangeCalendarTimeline? timeline = null)
    {
        await EnsureAuthenticatedAsync(timeline).ConfigureAwait(false);

        return await _dataAccessApi.GetCalendarTimeZoneSetting(_credentials.AccessToken).ConfigureAwait(false);
    }
}

/// <summary>A calendar item with its times in local time.</summary>
public record Office365CalendarEntry(string Subject, DateTime StartTime, DateTime EndTime);
