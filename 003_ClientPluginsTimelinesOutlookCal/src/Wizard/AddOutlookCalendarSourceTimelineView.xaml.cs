using System.Windows;
using System.Windows.Controls;
using Oblatix.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

/// <summary>
/// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
/// </summary>
public partial class AddOutlookCalendarSourceTimelineView : ViewControl {
    /// <summary>
    /// The view has no content of its own; content is supplied by the base view control.
    /// </summary>
    public AddOutlookCalendarSourceTimelineView() {
        InitializeComponent();
    }
}
