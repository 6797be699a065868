using Oblatix.ManicTime.Common;
using Oblatix.ManicTime.Plugins;
using Oblatix.ManicTime.Plugins.Timelines;
using Oblatix.ManicTime.Shared.Plugins;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;

namespace ClientPlugins.Timelines.OutlookCalendar;

[Plugin]
public class OutlookCalendarPlugin {
    private const string NameTranslationKey = "ManicTime.Plugin.OutlookCalendar.Name";

    public const string SourceTypeName = "ManicTime/OutlookCalendar";
    /// <summary>
    /// Both type names share one string, so the source and the timeline for the same calendars are
    /// matched by this identifier; changing either breaks that pairing.
    /// </summary>
    public const string TimelineTypeName = "ManicTime/OutlookCalendar";
}

public class OutlookCalendarPluginServiceConfigurator : IServiceConfigurator {
    public void ConfigureServices(IServiceCollection services) {
        // Registered as singletons, so each loader and fetcher must keep no per-timeline state.
        services.AddSingleton<OutlookCalendarDayViewLoader>();
        services.AddSingleton<OutlookCalendarActivityFetcher>();
    }
}
