using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.GoogleCalendar.Wizard
{
    /// <summary>A calendar of the account, to tick for the timeline.</summary>
    public class GoogleCalendarListItem : INotifyPropertyChanged
    {
        private bool isChecked;
        private string summary;
        private string id;
        private string description;
        private SolidColorBrush backgroundColor;

        public bool IsChecked
        {
            get => isChecked;
            set { if (isChecked == value) return; isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
        }

        public string Summary
        {
            get => summary;
            set { if (summary == value) return; summary = value; OnPropertyChanged(nameof(Summary)); }
        }

        public string Id
        {
            get => id;
            set { if (id == value) return; id = value; OnPropertyChanged(nameof(Id)); }
        }

        public string Description
        {
            get => description;
            set { if (description == value) return; description = value; OnPropertyChanged(nameof(Description)); }
        }

        public SolidColorBrush BackgroundColor
        {
            get => backgroundColor;
            set { if (ReferenceEquals(backgroundColor, value)) return; backgroundColor = value; OnPropertyChanged(nameof(BackgroundColor)); }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
