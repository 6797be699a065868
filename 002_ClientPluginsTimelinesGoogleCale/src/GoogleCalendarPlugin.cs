using Oblatix.ManicTime.Shared.Plugins;
using Oblatix.ManicTime.Plugins.Commands;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Plugins.Activities;


namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string NameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        [DynamicTimeline]
        public TimelineType GoogleCalendar(PluginContext context)
        {
            var translator = context.GetTranslator();

            // Declared before assignment so the factory lambda can capture it; the lambda runs
            // later and sees the created type.
            TimelineType timelineType = null;
            // The timeline type name and source type name share one string.
            timelineType = context.CreateTimelineType(
                TimelineTypeName,
                () => new GoogleCalendarTimeline(
                    timelineType,
                    "Show in {0}",
                    "TimelineImporting.ViewInGC.Hover",
                    t => t.TimelineType.GetDefaultDisplayName()
                ),
                () => translator.GetTranslation(NameKey),
                TimelineActionRoles.CalendarLogType
            );

            return timelineType;
        }
    }
}
