/*
 * Registers the Google Calendar source type with the host and provides the timeline type it uses.
 * The constructor registers the source type and wires the add-timeline view model factory, the
 * activity fetcher and the day-view loader into the registry under the same source type name. The
 * method marked DynamicTimeline builds the timeline type, whose factory creates a
 * GoogleCalendarTimeline for each new timeline.
 */
using System;
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.Plugins.Loaders;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Finkit.ManicTime.Plugins.Commands;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Plugins.Activities;


namespace ClientPlugins.Timelines.GoogleCalendar
{
    [Plugin]
    public class GoogleCalendarPlugin
    {
        /// <summary>
        /// The source type and the timeline type share this same string value, which is also passed
        /// for both name arguments of each GoogleCalendarTimeline.
        /// </summary>
        public const string SourceTypeName = "ManicTime/GoogleCalendar";
        public const string TimelineTypeName = "ManicTime/GoogleCalendar";
        private const string NameKey = "ManicTime.Plugin.GoogleCalendar.Name";

        public GoogleCalendarPlugin(ITranslator translator, ISourceTypeRegistry sourceTypeRegistry, GoogleCalendarDayViewLoader loader, Func<AddGoogleCalendarTimelineViewModel> createAddGoogleCalendarTimelineViewModel, GoogleCalendarActivityFetcher googleCalendarActivityFetcher)
        {
            // The display name is supplied as a lambda, so the translation is looked up each time
            // the name is requested rather than once at registration.
            sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NameKey), 4).WithHelpTopic(WebTopics.HelpAddGoogleTimeline));
            sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddGoogleCalendarTimelineViewModel);
            sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, googleCalendarActivityFetcher);
            sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
        }

        [DynamicTimeline]
        public TimelineType GoogleCalendar(PluginContext context)
        {
            var translator = context.GetTranslator();

            // Declaring the variable before assigning it lets the factory lambda capture it and
            // hand the created type to each timeline; the lambda reads the variable only when it
            // is invoked.
            TimelineType timelineType = null;
            timelineType = context.CreateTimelineType(
                TimelineTypeName,
                () => new GoogleCalendarTimeline(
                    timelineType,
                    TimelineTypeName,
                    TimelineTypeName,
                    t => t.TimelineType.GetDefaultDisplayName()
                ),
                () => translator.GetTranslation(NameKey),
                TimelineActionRoles.CalendarLogType
            );

            return timelineType;
        }
    }
}
