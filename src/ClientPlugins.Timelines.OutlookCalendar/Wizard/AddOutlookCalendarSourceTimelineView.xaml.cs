using System.Windows;
using System.Windows.Controls;
using Finkit.ManicTime.Client.Main.Views;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard;

/// <summary>
/// Interaction logic for AddOutlookCalendarSourceTimelineView.xaml
/// </summary>
public partial class AddOutlookCalendarSourceTimelineView : ViewControl {
    /// <summary>
    /// Lists the calendar folders of the page model, a check box each.
    /// </summary>
    public AddOutlookCalendarSourceTimelineView() {
        InitializeComponent();
    }
}
