/*
 * Drives a single wizard page that creates a calendar timeline or edits the one held in the wizard
 * state. A connection test refreshes the sign-in token, then fetches the calendar list and
 * re-checks the calendars the timeline already had. The user starts the test by command, and it
 * starts automatically when an existing timeline is loaded. Moving on validates the update
 * interval, copies title, interval, color, stored credentials and checked calendar ids onto the
 * timeline, and adds or updates it in the state. Visibility and error properties carry each
 * outcome to the view, and a token source shared by the test and cancel lets the user abort a
 * running test.
 */
using System;
using System.Collections.Concurrent;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Finkit.ManicTime.Client.Main.Views;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Core;
using Finkit.ManicTime.Common.Localization;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Logging;

namespace ClientPlugins.Timelines.ExchangeCalendar.Wizard
{
    /// <summary>
    /// The only page of its wizard, since GetNextPage returns null and IsLastPage is true. A null
    /// State.EditedTimeline selects the create path, and any other value selects the edit path.
    /// </summary>
    public class AddExchangeCalendarSourceTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly Office365Authentication authentication;
        /// <summary>
        /// The save copies its token fields onto the timeline, and OnViewLoaded loads an edited
        /// timeline's stored tokens into it.
        /// </summary>
        private readonly Office365Credentials _credentials;
        private readonly Office365CalendarService office365CalendarService;

        /// <summary>
        /// Set only on the edit path. The test passes its negation to RefreshTokenSilentlyAsync, so
        /// a new timeline passes true and an edited one passes false.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Non-null only while a test runs, and OnCancel acts only when it is set.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;

        public DelegateCommand TestConnectionCommand { get; set; }

        /// <summary>
        /// Interval in whole seconds, kept as text and parsed when the timeline is saved.
        /// </summary>
        private string updateInterval;
        public string UpdateInterval
        {
            get => updateInterval;
            set
            {
                // Each setter here raises PropertyChanged only when the value actually changes.
                if (updateInterval == value)
                {
                    return;
                }

                updateInterval = value;
                OnPropertyChanged("UpdateInterval");
            }
        }

        private string title;
        public string Title
        {
            get => title;
            set
            {
                if (title == value)
                {
                    return;
                }

                title = value;
                OnPropertyChanged("Title");
            }
        }

        private bool connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get => connectionStatusVisible;
            set
            {
                if (connectionStatusVisible == value)
                {
                    return;
                }

                connectionStatusVisible = value;
                OnPropertyChanged(nameof(ConnectionStatusVisible));
            }
        }

        private bool isAuthSuccess;
        public bool IsAuthSuccess
        {
            get => isAuthSuccess;
            set
            {
                if (isAuthSuccess == value)
                {
                    return;
                }

                isAuthSuccess = value;
                OnPropertyChanged(nameof(IsAuthSuccess));
            }
        }

        private Exception error;
        public Exception Error
        {
            get => error;
            set
            {
                if (error == value)
                {
                    return;
                }

                error = value;
                OnPropertyChanged(nameof(Error));
            }
        }

        private bool noCalendarsSelectedMessageVisible;
        public bool NoCalendarsSelectedMessageVisible
        {
            get => noCalendarsSelectedMessageVisible;
            set
            {
                if (noCalendarsSelectedMessageVisible == value)
                {
                    return;
                }

                noCalendarsSelectedMessageVisible = value;
                OnPropertyChanged(nameof(NoCalendarsSelectedMessageVisible));
            }
        }

        private string connectionErrorHelpTopic;
        public string ConnectionErrorHelpTopic
        {
            get => connectionErrorHelpTopic;
            set
            {
                if (connectionErrorHelpTopic == value)
                {
                    return;
                }

                connectionErrorHelpTopic = value;
                OnPropertyChanged(nameof(ConnectionErrorHelpTopic));
            }
        }

        private bool calendarListVisible;
        public bool CalendarListVisible
        {
            get => calendarListVisible;
            set
            {
                if (calendarListVisible == value)
                {
                    return;
                }

                calendarListVisible = value;
                OnPropertyChanged(nameof(CalendarListVisible));
            }
        }

        /// <summary>
        /// Replaced by each successful test, and the save reads the items' IsChecked flags as the
        /// user's selection.
        /// </summary>
        private Office365CalendarViewModelItem[] calendarList;
        public Office365CalendarViewModelItem[] CalendarList
        {
            get => calendarList;
            set
            {
                if (calendarList == value)
                {
                    return;
                }

                calendarList = value;
                OnPropertyChanged(nameof(CalendarList));
            }
        }

        public AddExchangeCalendarSourceTimelineViewModel(ITimelineFactory timelineFactory, Office365Credentials credentials,
            Office365Authentication authentication, Office365CalendarService office365CalenderService)
        {
            this.timelineFactory = timelineFactory;
            _credentials = credentials;
            this.authentication = authentication;
            this.office365CalendarService = office365CalenderService;
            Name = Translation.Current["ExchangeCalendar/NewTimelineWindow.Title"];
            Title = Translation.Current["ExchangeCalendar/NewTimelineWindow.Title"];
            // New timelines default to a 60 second update interval.
            UpdateInterval = "60";
            HelpTopic = WebTopics.HelpAddExchangeTimeline;
            IsAuthSuccess = false;
            // Enabled from the start, so on a new timeline the user must run the test to fill the
            // calendar list.
            TestConnectionCommand = new DelegateCommand(TestConnectionAsync) { CanExecute = true };
            ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }

        public override void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            // Only the edit path fills in the fields and tests automatically, while a new timeline
            // waits for the user.
            if (State.EditedTimeline != null)
            {
                Title = string.IsNullOrEmpty(State.EditedTimeline.DisplayName) ? Translation.Current["All/Group.DefaultTimelineGroupName"] : State.EditedTimeline.DisplayName;
                // Invariant culture keeps the text in a form the save can parse, so five minutes
                // gives "300".
                UpdateInterval = State.EditedTimeline.UpdateInterval.TotalSeconds.ToString(CultureInfo.InvariantCulture);
                // The edited timeline must be an ExchangeCalendarTimeline, or this cast throws.
                var timeLine = (ExchangeCalendarTimeline)State.EditedTimeline;
                if (timeLine.AccessToken != null)
                {
                    // Loads the stored tokens for the silent refresh, and a timeline without a
                    // token leaves the credentials unchanged.
                    _credentials.SetGlobalCredentialsFromTimelineOptions(timeLine);
                }
                initialized = true;
                // Stops a second test from being started during the automatic one. The test
                // enables the command again when it ends.
                TestConnectionCommand.CanExecute = false;

                // Not awaited, because async void returns at the first await, while the sign-in
                // is still in progress.
                TestConnectionAsync();
            }
        }

        private async void TestConnectionAsync()
        {
            // Clears the outcome of any earlier test before starting.
            Error = null;
            ConnectionStatusVisible = false;
            NoCalendarsSelectedMessageVisible = false;
            try
            {
                IsRefreshing = true;
                ShowCancelButton = true;
                // A new source for each test, which OnCancel reads to abort the refresh.
                cancellationTokenSource = new CancellationTokenSource();
                // After this ConfigureAwait(false), the rest of the method may continue off the UI
                // thread.
                await authentication.RefreshTokenSilentlyAsync(!initialized, cancellationTokenSource.Token).ConfigureAwait(false);

                // Reached only if the refresh did not throw, because a failed or cancelled refresh
                // jumps to the catch.
                await GenerateCalendarData().ConfigureAwait(false);

                IsAuthSuccess = true;
            }
            catch (Exception e)
            {
                // Any failure, cancellation included, shows the error, hides the calendar list and
                // is logged.
                Error = e;
                ConnectionStatusVisible = true;
                IsAuthSuccess = false;

                ApplicationLog.WriteError(e);

                CalendarListVisible = false;
            }
            finally
            {
                // Runs on the UI thread because of ConfigureAwait(false) above. It enables the
                // test command again so the user can test again, including on the edit path where
                // OnViewLoaded disabled it.
                Application.Current.Dispatcher.Invoke(EnableTestConnectionCommand);
                ShowCancelButton = false;
                IsRefreshing = false;
                // Cleared so that a later cancel no longer applies to this test.
                cancellationTokenSource = null;
            }
        }

        private async Task GenerateCalendarData()
        {
            // Null for a new timeline, so nothing is pre-checked.
            var editedTimeline = (ExchangeCalendarTimeline)State.EditedTimeline;
            // The fetched result replaces the whole list, which drops any checks the user made
            // before this test.
            CalendarList = await office365CalendarService.GetCalendarViewModelItems();
            if (editedTimeline != null && editedTimeline.SelectedCalendars != null)
            {
                // Matches by Id, so saved ids a and c with a fetched list a, b, c leave a and c
                // checked and b unchecked.
                CalendarList.Each(x => {
                    if (editedTimeline.SelectedCalendars.Contains(x.Id))
                    {
                        x.IsChecked = true;
                    }
                });
            }
            // The list is shown only once it has been fetched.
            CalendarListVisible = true;
        }

        public override async Task<bool> CanMoveToNextPage()
        {
            // Task.Run keeps the caller from waiting on the dispatcher. Dispatcher.Invoke runs the
            // validation on the UI thread, where it sets bound properties and may show a message
            // box.
            return await Task.Run(() => Application.Current.Dispatcher.Invoke(ValidateAndSaveTimeline));
        }

        private int GetTimelineColor()
        {
            // Keeps an edited timeline's color, while a new one gets RGB 51, 153, 255.
            return State.EditedTimeline?.Color ?? ColorHelper.RgbValuesToColor(51, 153, 255);
        }

        private bool CreateOrUpdateTimelineOptions()
        {
            try
            {
                ExchangeCalendarTimeline timeline;
                // On the create path the factory builds a fresh timeline that is not yet in the
                // wizard state.
                if (State.EditedTimeline == null)
                {
                    timeline = (ExchangeCalendarTimeline)timelineFactory.Create(ExchangeCalendarLoaderPluginConstants.SourceTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName);
                    timeline.SourceTypeName = ExchangeCalendarLoaderPluginConstants.SourceTypeName;
                }
                else
                {
                    // The edit path changes the edited object in place.
                    timeline = (ExchangeCalendarTimeline)State.EditedTimeline;
                }

                timeline.DisplayName = !string.IsNullOrEmpty(Title) ? Title : Translation.Current["All/Group.DefaultTimelineGroupName"];
                // An empty interval means 60 seconds. Any other text goes to int.Parse, which
                // throws on non-numbers, and the catch below handles that.
                timeline.UpdateInterval = TimeSpan.FromSeconds(string.IsNullOrEmpty(UpdateInterval) ? 60 : int.Parse(UpdateInterval));
                timeline.Color = GetTimelineColor();

                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(StringResources.GetString(16901), out _);
                ((ConcurrentDictionary<string, object>)timeline.Properties).TryRemove(StringResources.GetString(17143), out _);
                // The two property keys removed above are dropped before the current credentials
                // are written. The casts require Properties to be a ConcurrentDictionary, or they
                // throw.
                timeline.AccessToken = _credentials.AccessToken;

                // The expiry is stored as an ISO 8601 string.
                timeline.ValidUntilUtc = SharedDateTimeHelper.FormatIso8601(_credentials.ValidUntilUtc);
                timeline.SerializedTokenCacheFormat = _credentials.SerializedTokenCacheFormat;

                if (_credentials.SerializedTokenCache != null)
                {
                    // Each element is converted to int for storage, and a null cache leaves the
                    // timeline's previous value in place.
                    timeline.SerializedTokenCache = _credentials.SerializedTokenCache.Select(x => (int)x).ToArray();
                }

                timeline.SourceAddress = "";

                // validate if at least one calendar is selected
                var checkedCalendars = CalendarList.Where(x => x.IsChecked).ToArray();
                // The fields above are already written by this point. On the edit path a false
                // return therefore still leaves them changed on the edited object.
                if (!checkedCalendars.Any())
                {
                    ViewHelper.ShowMessage(Application.Current.MainWindow, Translation.Current["ExchangeCalendar/NewTimelineWindow.NoCalendarsSelectedMessageText"],
                        Translation.Current["ExchangeCalendar/NewTimelineWindow.NoCalendarsSelectedMessageTitle"], MessageButtons.Ok);
                    NoCalendarsSelectedMessageVisible = true;
                    return false;
                }
                NoCalendarsSelectedMessageVisible = false;

                // Only the ids of checked calendars are stored.
                timeline.SelectedCalendars = checkedCalendars.Select(x => x.Id).ToArray();


                // Adds a created timeline to the wizard state, or updates the edited one there.
                if (State.EditedTimeline == null)
                {
                    State.AddTimeline(timeline);
                }
                else
                {
                    State.UpdateTimeline(timeline);
                }
                return true;
            }
            catch (Exception exception)
            {
                // Any failure while building or saving is shown as an error and returned as false.
                IsAuthSuccess = false;
                Error = exception;
            }
            return false;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // No further page follows, so this page ends the wizard.
            return null;
        }

        public override bool IsLastPage => true;

        protected override void OnCancel()
        {
            // Cancel only has an effect while a connection test is running. Otherwise the page
            // stays open.
            // Read once, as the test's finally may clear the field at the same time.
            var tokenSource = cancellationTokenSource;
            if (tokenSource != null)
            {
                // Cancels and disposes the source, then closes the page with Cancel as the result.
                tokenSource.Cancel();
                tokenSource.Dispose();
                OnCloseRequested(MessageButtons.Cancel);
            }
        }

        /// <summary>
        /// Returns a value only so that it fits the Func overload of Dispatcher.Invoke, and the
        /// caller ignores the result.
        /// </summary>
        private bool EnableTestConnectionCommand()
        {
            TestConnectionCommand.CanExecute = true;
            return true;
        }

        private bool ValidateAndSaveTimeline()
        {
            // Empty or non-integer text, such as "abc" or "1.5", is replaced with a resource value
            // before saving.
            if (string.IsNullOrEmpty(UpdateInterval) || !int.TryParse(UpdateInterval, out _))
            {
                UpdateInterval = StringResources.GetString(17028);
            }

            if (CreateOrUpdateTimelineOptions())
            {
                return true;
            }

            // Shows the connection status only when the failure was not the no-calendar case, so
            // the two messages never appear together.
            ConnectionStatusVisible = !NoCalendarsSelectedMessageVisible;
            return false;
        }
    }
}
