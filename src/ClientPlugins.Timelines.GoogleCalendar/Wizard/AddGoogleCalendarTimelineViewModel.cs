/*
 * Lets the user authorize a Google calendar account and choose which of its calendars a timeline
 * shows, for a new timeline or one being edited. For a new timeline, the authorize command fetches
 * credentials under a key made for this page and then loads the calendar list. For an existing
 * timeline, the list loads when the view opens and authorization is disabled. When the wizard
 * tries to finish, CanMoveToNextPage runs SetUpTimeline on the UI dispatcher, which builds or
 * updates the timeline from the title and the ticked calendars and passes it to the wizard state.
 * The credential, CalendarList and the cancellation source are shared between the command,
 * SetUpTimeline and OnCancel.
 */
namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    using System;
    using System.Threading;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Finkit.ManicTime.Common;
    using Finkit.ManicTime.Client.Main.Views;
    using Finkit.ManicTime.Client.Views;
    using Finkit.ManicTime.Common.Core;
    using Finkit.ManicTime.Common.Localization;
    using Finkit.ManicTime.Shared.Helpers;
    using Google.Apis.Auth.OAuth2;

    /// <summary>
    /// Description of Wizard View Model Class.
    /// </summary>
    public class AddGoogleCalendarTimelineViewModel : WizardModel<TimelineEditorWizardState>
    {
        private readonly ITimelineFactory timelineFactory;
        private readonly GoogleCalendarService googleCalendarService;
        /// <summary>
        /// Set only by GetCredentials and cleared when authorization throws; SetUpTimeline will not
        /// create a new timeline while it is null.
        /// </summary>
        private UserCredential credential;
        /// <summary>
        /// Non-null only while the authorize command is awaiting credentials, because its finally
        /// block resets it, so OnCancel has something to cancel only in that window.
        /// </summary>
        private CancellationTokenSource cancellationTokenSource;
        
        /// <summary>
        /// Made once per page, used both for fetching credentials and for listing calendars of a
        /// new timeline, and saved as that timeline's TimelineKey, so a later edit lists calendars
        /// under the same key.
        /// </summary>
        private readonly string timelineKey = Guid.NewGuid().ToString();

        public DelegateCommand AuthorizeCommand { get; private set; }

        #region Properties
        private string title;
        public string Title
        {
            get { return this.title; }
            set
            {
                if (this.title == value)
                {
                    return;
                }

                this.title = value;
                this.OnPropertyChanged(nameof(this.Title));
            }
        }

        private bool connectionStatusVisible;
        public bool ConnectionStatusVisible
        {
            get { return this.connectionStatusVisible; }
            set
            {
                if (this.connectionStatusVisible == value)
                {
                    return;
                }

                this.connectionStatusVisible = value;
                this.OnPropertyChanged(nameof(this.ConnectionStatusVisible));
                // ConnectionSuccessful is computed and has no setter, so its change is announced
                // here alongside the visibility flag.
                this.OnPropertyChanged(nameof(this.ConnectionSuccessful));
            }
        }

        private Exception error;
        public Exception Error
        {
            get { return this.error; }
            set
            {
                if (this.error == value)
                {
                    return;
                }

                this.error = value;
                // Runs on every change, including the reset to null at the start of each
                // authorization attempt.
                ViewHelper.ShowError(this.WindowHost, this.error);

                this.OnPropertyChanged(nameof(this.Error));
            }
        }
        
        private GoogleCalendarListItem[] calendarList;
        public GoogleCalendarListItem[] CalendarList
        {
            get { return this.calendarList; }
            set
            {
                if (this.calendarList == value)
                {
                    return;
                }
                
                this.calendarList = value;
                this.OnPropertyChanged(nameof(this.CalendarList));
            }
        }
        
        private bool calendarListVisible;
        public bool CalendarListVisible
        {
            get { return this.calendarListVisible; }
            set
            {
                if (this.calendarListVisible == value)
                {
                    return;
                }

                this.calendarListVisible = value;
                this.OnPropertyChanged(nameof(this.CalendarListVisible));
            }
        }

        private string connectionErrorHelpTopic;
        public string ConnectionErrorHelpTopic
        {
            get { return this.connectionErrorHelpTopic; }
            set
            {
                if (this.connectionErrorHelpTopic == value)
                {
                    return;
                }

                this.connectionErrorHelpTopic = value;
                this.OnPropertyChanged(nameof(this.ConnectionErrorHelpTopic));
            }
        }

        public bool ConnectionSuccessful
        {
            // True when an existing timeline is being edited or credentials were obtained, and no
            // error is set; for example, a new timeline whose authorization was cancelled has a
            // null credential and yields false.
            get { return (this.State.EditedTimeline != null || this.credential != null) && this.Error == null; }
        }

        #endregion

        #region Constructor
        public AddGoogleCalendarTimelineViewModel(ITimelineFactory timelineFactory, GoogleCalendarService googleCalendarService)
        {
            this.timelineFactory = timelineFactory;
            this.googleCalendarService = googleCalendarService;

            this.Name = Translation.Current["GoogleCalendar/Title"];
            this.Title = Translation.Current["GoogleCalendar/Title"];
            this.HelpTopic = WebTopics.HelpAddGoogleTimeline;
            // Authorizes first, then loads the calendar list, then shows the connection status;
            // busy and cancel indicators are cleared in finally whatever the outcome.
            this.AuthorizeCommand = new DelegateCommand(async () =>
            {
                try
                {
                    // An error of an earlier attempt no longer holds.
                    this.Error = null;
                    this.IsRefreshing = true;
                    this.ShowCancelButton = true;
                    this.cancellationTokenSource = new CancellationTokenSource();

                    // The returned bool is not used; the outcome is carried by the credential
                    // field.
                    await this.GetCredentials(this.cancellationTokenSource.Token);
                }
                // ReSharper disable once EmptyGeneralCatchClause
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    // Discarding the credential makes ConnectionSuccessful false and stops
                    // SetUpTimeline from creating a timeline.
                    this.credential = null;
                    this.Error = e;
                }
                finally
                {
                    this.ShowCancelButton = false;
                    this.IsRefreshing = false;
                    this.cancellationTokenSource = null;
                }
                // Runs even after a failed or cancelled authorization, so the calendar list is
                // still attempted with the same timeline key; its own failure is reported separately.
                try
                {
                    await this.LoadExistingCalendarSettings();
                }
                catch (Exception e)
                {
                    this.Error = e;    
                }

                // Credential and Error may both have changed without notifying this computed
                // property, so it is raised explicitly before the status is shown.
                this.OnPropertyChanged(nameof(this.ConnectionSuccessful));
                this.ConnectionStatusVisible = true;
                
            });
            this.ConnectionErrorHelpTopic = WebTopics.AuthenticationIssues;
        }
        #endregion

        /// <summary>
        /// Because this is async void, exceptions from loading the list are caught here and
        /// surfaced through Error rather than escaping.
        /// </summary>
        public override async void OnViewLoaded(bool isReloaded)
        {
            base.OnViewLoaded(isReloaded);
            if (this.State.EditedTimeline != null)
            {
                // An empty or null saved display name falls back to the translated default title.
                this.Title = string.IsNullOrEmpty(this.State.EditedTimeline.DisplayName)
                    ? Translation.Current["GoogleCalendar/Title"]
                    : this.State.EditedTimeline.DisplayName;

                try
                {
                    await this.LoadExistingCalendarSettings();
                }
                catch (Exception e)
                {
                    this.Error = e;
                }
            }
            
            // Existing timelines keep their saved key and credentials, so authorization is only
            // offered for a new one.
            this.AuthorizeCommand.CanExecute = this.State.EditedTimeline == null;
        }

        private async Task LoadExistingCalendarSettings()
        {
            // Existing timelines list calendars under their saved TimelineKey and pre-tick the
            // calendars already shown; new ones use this page's timeline key.
            if (this.State.EditedTimeline is GoogleCalendarTimeline editedTimeline)
            {
                this.CalendarList = await this.googleCalendarService.GetCalendarList(editedTimeline.TimelineKey);
                if (editedTimeline.CalendarsToShow != null)
                {
                    // Ticks calendars whose Id appears in the saved selection; calendars not in it
                    // keep the state the service returned.
                    this.CalendarList.Each(x =>
                    {
                        if (editedTimeline.CalendarsToShow.Contains(x.Id))
                        {
                            x.IsChecked = true;
                        }
                    });
                }
            }
            else
            {
                this.CalendarList = await this.googleCalendarService.GetCalendarList(this.timelineKey);
            }
            // Reached only if GetCalendarList did not throw, so the list stays hidden after a
            // failed load.
            this.CalendarListVisible = true;
        }
        
        /// <summary>
        /// ExecuteOnUi marshals SetUpTimeline onto the UI dispatcher, and its result decides
        /// whether the wizard may finish.
        /// </summary>
        public override async Task<bool> CanMoveToNextPage()
        {
            return await Task.Factory.StartNew(this.ExecuteOnUi);
        }

        private async Task<bool> GetCredentials(CancellationToken cancellationToken)
        {
            this.credential = await this.googleCalendarService.GetCredentialsAsync(this.timelineKey, cancellationToken);
            return this.credential != null;
        }

        // ReSharper disable once FunctionComplexityOverflow
        private bool SetUpTimeline()
        {
            // Hidden before validation; it is shown again below only when no calendar is ticked.
            this.ConnectionStatusVisible = false;
            GoogleCalendarTimeline timeline;
            if (this.State.EditedTimeline == null)
            {
                // A new timeline without credentials is refused without setting Error, so no
                // message is shown.
                if (this.credential == null)
                {
                    return false;
                }
                // The factory result is cast, so it must produce a GoogleCalendarTimeline for
                // these type names.
                timeline = (GoogleCalendarTimeline)this.timelineFactory.Create(GoogleCalendarPlugin.SourceTypeName, GoogleCalendarPlugin.TimelineTypeName);
                timeline.SourceTypeName = GoogleCalendarPlugin.SourceTypeName;
                timeline.SourceAddress = string.Empty;
                // Ties the new timeline to the key its credentials and calendar list were fetched
                // with.
                timeline.TimelineKey = this.timelineKey;
            }
            else
            {
                timeline = (GoogleCalendarTimeline)this.State.EditedTimeline;
            }

            timeline.DisplayName = !string.IsNullOrEmpty(this.Title)
                ? this.Title
                : Translation.Current["GoogleCalendar/Title"];

            // Both new and edited timelines get a fixed ten-minute update interval, replacing any
            // earlier value.
            timeline.UpdateInterval = TimeSpan.FromMinutes(10);

            // CalendarList is null until LoadExistingCalendarSettings has loaded it, and then no
            // calendar is ticked.
            var calendarList = this.CalendarList?.Where(c => c.IsChecked).ToArray() ?? new GoogleCalendarListItem[0];

            if (calendarList.Any() == false)
            {
                // Setting Error shows it through ViewHelper and makes ConnectionSuccessful false;
                // returning false keeps the wizard on this page.
                this.Error = new ArgumentException("GoogleCalendar/NoCalVisibilityError");
                this.ConnectionStatusVisible = true;
                return false;
            }
            
            // Only the ids of the ticked calendars are stored, in the order the list holds them.
            timeline.CalendarsToShow = calendarList.Select(x => x.Id).ToArray();
       
            // The same check as above decides whether the wizard state gains a new timeline or
            // updates the edited one.
            if (this.State.EditedTimeline == null)
            {
                this.State.AddTimeline(timeline);
            }
            else
            {
                this.State.UpdateTimeline(timeline);
            }
            
            return true;
        }

        public override WizardModel<TimelineEditorWizardState> GetNextPage()
        {
            // This is the only page of the wizard, so there is no next page.
            return null;
        }

        public override bool IsLastPage
        {
            get { return true; }
        }

        /// <summary>
        /// Acts only while authorization is pending: it cancels the credential request, which the
        /// command catches as OperationCanceledException, and then asks to close with Cancel.
        /// </summary>
        protected override void OnCancel()
        {
            if (this.cancellationTokenSource != null)
            {
                this.cancellationTokenSource.Cancel();
                this.cancellationTokenSource.Dispose();
                this.OnCloseRequested(MessageButtons.Cancel);
            }
        }

        private bool ExecuteOnUi()
        {
            // Dispatcher.Invoke runs SetUpTimeline synchronously on the UI thread, since it sets
            // bound properties, and returns its bool.
            return Application.Current.Dispatcher.Invoke(this.SetUpTimeline);
            
        }
    }
}
