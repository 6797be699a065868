/*
 * Wraps read-only Google Calendar access for a timeline. OAuth credentials are stored per timeline
 * key in a file data store. Each call builds a fresh CalendarService from them and fetches data
 * through GoogleApiService. Calendar colors are fetched on the first event request and reused
 * afterwards. Calendar list entries are mapped to unchecked list items whose brush comes from the
 * entry's background color.
 */
using Google.Apis.Auth.OAuth2;
using Google.Apis.Calendar.v3;
using Google.Apis.Util.Store;
using ManicTime.GoogleCalendar;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Calendar.v3.Data;
using Google.Apis.Services;
using Finkit.ManicTime.Shared.Helpers;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class GoogleCalendarService
    {
        private readonly FileDataStore _store;

        private readonly string _clientSecret = "<client-secret>";

        private readonly string _clientId = "<client-id>";

        public GoogleCalendarService(string keyPath)
        {
            // Passing true makes the library use keyPath as a full folder path instead of a path
            // under the application data folder.
            _store = new FileDataStore(keyPath, true);
        }

        public async Task<UserCredential> GetCredentialsAsync(string timelineKey, CancellationToken cancellationToken)
        {
            try
            {
                var clientSecrets = new ClientSecrets { ClientId = _clientId, ClientSecret = _clientSecret };

                var scopes = new[] { CalendarService.Scope.CalendarReadonly };

                // The timeline key is the user key in the store, so each timeline keeps its own
                // token, and the broker reuses a stored token before asking the user to sign in.
                return await GoogleWebAuthorizationBroker.AuthorizeAsync(clientSecrets, scopes, timelineKey, cancellationToken, _store).ConfigureAwait(false);
            }
            catch (ArgumentException)
            {
                // The caller gets a generic exception asking the user to authenticate again.
                throw new Exception("Credentials are not up to date, please reauthenticate.");
            }
        }

        public async Task<CalendarEventGroup[]> GetCalendarEvents(string timelineKey, DateTime from, DateTime to, string[] calendarIds)
        {
            // Colors are loaded only while the property is null, so later calls and any value set
            // from outside are reused.
            if (CalendarColors == null)
            {
                await LoadCalendarColors(timelineKey);
            }

            var service = await GetService(timelineKey).ConfigureAwait(false);

            return await GoogleApiService.GetCalendarEventsAsync(service, from, to, calendarIds, CalendarColors).ConfigureAwait(false);
        }

        public async Task<GoogleCalendarListItem[]> GetCalendarList(string timelineKey)
        {
            var service = await GetService(timelineKey).ConfigureAwait(false);

            // Only the Items of the list response are mapped.
            return (await GoogleApiService.GetCalendarListAsync(service)).Items.Select(GetListItem).ToArray();
        }

        public IDictionary<string, ColorDefinition> CalendarColors { get; set; }

        private async Task LoadCalendarColors(string timelineKey)
        {
            var service = await GetService(timelineKey).ConfigureAwait(false);

            CalendarColors = await GoogleApiService.GetColorsAsync(service).ConfigureAwait(false);
        }

        private async Task<CalendarService> GetService(string timelineKey)
        {
            // CancellationToken.None means building a service can't be cancelled.
            var credentials = await GetCredentialsAsync(timelineKey, CancellationToken.None);

            return new CalendarService(
                new BaseClientService.Initializer
                {
                    HttpClientInitializer = credentials,
                    ApplicationName = "ManicTime",
                });
        }

        private System.Windows.Media.Color ToMediaColor(int color)
        {
            // The int is read as 0xAARRGGBB: 0xFF336699 gives A=255, R=0x33, G=0x66, B=0x99, which
            // are copied into a WPF color.
            var argb = System.Drawing.Color.FromArgb(color);
            return System.Windows.Media.Color.FromArgb(argb.A, argb.R, argb.G, argb.B);
        }

        private GoogleCalendarListItem GetListItem(CalendarListEntry x)
        {
            // Every entry starts unchecked.
            return new GoogleCalendarListItem
            {
                IsChecked = false,
                Summary = x.Summary,
                Id = x.Id,
                Description = x.Description,
                BackgroundColor = new System.Windows.Media.SolidColorBrush(ToMediaColor(ColorHelper.ToArgb(x.BackgroundColor)))
            };
        }
    }
}
