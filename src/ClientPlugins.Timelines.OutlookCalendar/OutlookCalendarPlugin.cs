/*
 * Registers the Outlook calendar timeline and source types when the plugin is constructed. The
 * configurator puts the day view loader and the activity fetcher into the container, along with
 * the wizard view model that the constructor's factory delegate produces. The timeline type and
 * the source type use the same name string and the same translated display name. The add-timeline
 * wizard, activity fetcher and day view loader are then registered under the source type name.
 */
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using ClientPlugins.Timelines.OutlookCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins.Loaders;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin {
    private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";

    public OutlookCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, OutlookCalendarDayViewLoader loader, Func<AddOutlookCalendarSourceTimelineViewModel> createAddOutlookCalendarSourceTimelineViewModel, OutlookCalendarActivityFetcher outlookCalendarActivityFetcher) {
        // Allowing multiple instances means more than one timeline of this type may exist at once.
        TimelineType timelineType = new TimelineType(pluginContext.Spec, TimelineTypeName, () => translator.GetTranslation(NameTranslationKey)).WithAllowMultipleInstances(true);
        timelineTypeRegistry.RegisterTimeline(timelineType);
        // The factory passes the type name as both the type name and the generic type name, and
        // takes its display name from the timeline type's default.
        timelineTypeRegistry.RegisterTimelineFactory(TimelineTypeName, () => new OutlookCalendarTimeline(timelineType, TimelineTypeName, TimelineTypeName, t => t.TimelineType.GetDefaultDisplayName()));
        sourceTypeRegistry.RegisterSourceType(new SourceType(SourceTypeName, () => translator.GetTranslation(NameTranslationKey), 3));
        sourceTypeRegistry.RegisterAddTimelineViewModelFactory(SourceTypeName, createAddOutlookCalendarSourceTimelineViewModel);
        sourceTypeRegistry.RegisterActivityFetcher(SourceTypeName, outlookCalendarActivityFetcher);
        sourceTypeRegistry.RegisterDayViewLoader(SourceTypeName, loader);
    }

    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";
}

public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator {
    public void ConfigureServices(IServiceCollection services) {
        // Singletons, so every registry that uses the loader or the fetcher shares a single
        // instance.
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
        // Transient, so the wizard model is not shared between resolutions.
        services.AddTransient<AddOutlookCalendarSourceTimelineViewModel>();
    }
}
