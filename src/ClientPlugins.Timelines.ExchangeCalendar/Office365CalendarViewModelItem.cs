using System.ComponentModel;
using System.Windows.Media;

namespace ClientPlugins.Timelines.ExchangeCalendar;

/// <summary>A calendar of the mailbox, to tick for the timeline.</summary>
public class Office365CalendarViewModelItem : INotifyPropertyChanged
{
    private string id;
    private string name;
    private bool isChecked;
    private Color calendarColor;

    public string Id
    {
        get => id;
        set { if (id == value) return; id = value; OnPropertyChanged(nameof(Id)); }
    }

    public string Name
    {
        get => name;
        set { if (name == value) return; name = value; OnPropertyChanged(nameof(Name)); }
    }

    public bool IsChecked
    {
        get => isChecked;
        set { if (isChecked == value) return; isChecked = value; OnPropertyChanged(nameof(IsChecked)); }
    }

    public Color CalendarColor
    {
        get => calendarColor;
        set { if (calendarColor == value) return; calendarColor = value; OnPropertyChanged(nameof(CalendarColor)); }
    }

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public event PropertyChangedEventHandler PropertyChanged = delegate { };
}
