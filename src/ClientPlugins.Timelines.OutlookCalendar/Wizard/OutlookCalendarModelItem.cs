/*
 * A bindable wizard row that pairs a folder with a check state and raises PropertyChanged only on
 * a real change.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

public class OutlookCalendarModelItem : INotifyPropertyChanged {
    private bool isChecked;
    private OutlookCalendarFolder outlookCalendarFolder;

    public bool IsChecked {
        get => isChecked;
        set {
            if (isChecked == value)
                return;
            isChecked = value;
            OnPropertyChanged(nameof(IsChecked));
        }
    }
    public OutlookCalendarFolder OutlookCalendarFolder {
        get => outlookCalendarFolder;
        set {
            // Comparison is by reference, so an equal but distinct folder object still replaces
            // the old one and notifies.
            if (ReferenceEquals(outlookCalendarFolder, value))
                return;
            outlookCalendarFolder = value;
            OnPropertyChanged(nameof(OutlookCalendarFolder));
        }
    }

    protected void OnPropertyChanged(string propertyName) {
        PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// The empty default handler keeps PropertyChanged non-null, so Invoke works with no
    /// subscribers.
    /// </summary>
    public event PropertyChangedEventHandler PropertyChanged = delegate { };
}
