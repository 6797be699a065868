// Stand-in for the host application's views and wizard: pages of the add-timeline wizard, commands, messages, translations.
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Common
{
    public enum MessageButtons
    {
        Ok,
        Cancel,
    }
}

namespace Finkit.ManicTime.Common.Core
{
    /// <summary>A command that runs an action while CanExecute is set.</summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action execute;
        private bool canExecute = true;

        public DelegateCommand(Action execute) => this.execute = execute;

        public event EventHandler? CanExecuteChanged;

        public bool CanExecute
        {
            get => canExecute;
            set
            {
                canExecute = value;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        bool ICommand.CanExecute(object? parameter) => canExecute;

        public void Execute(object? parameter) => execute();
    }
}

namespace Finkit.ManicTime.Common.Localization
{
    /// <summary>The host's translations are not here: a key stands for its own text.</summary>
    public class Translation
    {
        public static Translation Current { get; } = new();

        public string this[string key] => key;
    }
}

namespace Finkit.ManicTime.Client.Views
{
    public static class WebTopics
    {
        public const string HelpAddExchangeTimeline = "help/add-exchange-timeline";
        public const string HelpAddGoogleTimeline = "help/add-google-timeline";
        public const string AuthenticationIssues = "help/authentication-issues";
    }

    public static class ViewHelper
    {
        public static void ShowError(Window? owner, Exception? error)
        {
            if (error != null)
                ShowMessage(owner, error.Message, "Error", MessageButtons.Ok);
        }

        public static void ShowMessage(Window? owner, string text, string title, MessageButtons buttons) =>
            MessageBox.Show(owner ?? Application.Current.MainWindow, text, title, buttons == MessageButtons.Ok ? MessageBoxButton.OK : MessageBoxButton.OKCancel);
    }
}

namespace Finkit.ManicTime.Client.Main.Views
{
    /// <summary>The base of the plugins' views.</summary>
    public class ViewControl : UserControl
    {
    }

    /// <summary>What the add-or-edit timeline wizard works on: the timeline being edited (null when adding) and the timelines it saves.</summary>
    public class TimelineEditorWizardState
    {
        public Timeline? EditedTimeline { get; set; }
        public List<Timeline> AddedTimelines { get; } = new();
        public List<Timeline> UpdatedTimelines { get; } = new();

        public void AddTimeline(Timeline timeline) => AddedTimelines.Add(timeline);

        public void UpdateTimeline(Timeline timeline) => UpdatedTimelines.Add(timeline);
    }

    /// <summary>A page of a wizard over a state.</summary>
    public abstract class WizardModel<TState> : INotifyPropertyChanged where TState : new()
    {
        private bool isRefreshing;
        private bool showCancelButton;

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>Asks the wizard to close, with the button that closed it.</summary>
        public event Action<MessageButtons>? CloseRequested;

        public string Name { get; set; }
        public string HelpTopic { get; set; }
        public TState State { get; set; } = new();
        public Window? WindowHost { get; set; }

        public bool IsRefreshing
        {
            get => isRefreshing;
            set { isRefreshing = value; OnPropertyChanged(nameof(IsRefreshing)); }
        }

        public bool ShowCancelButton
        {
            get => showCancelButton;
            set { showCancelButton = value; OnPropertyChanged(nameof(ShowCancelButton)); }
        }

        public virtual bool IsLastPage => false;

        public virtual void OnViewLoaded(bool isReloaded)
        {
        }

        /// <summary>Whether the wizard may leave the page; the last page saves here.</summary>
        public virtual Task<bool> CanMoveToNextPage() => Task.FromResult(true);

        public abstract WizardModel<TState> GetNextPage();

        public void Cancel() => OnCancel();

        protected virtual void OnCancel() => OnCloseRequested(MessageButtons.Cancel);

        protected void OnCloseRequested(MessageButtons button) => CloseRequested?.Invoke(button);

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
