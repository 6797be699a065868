/*
 * Registers the plugin's services with the dependency injection container. The calendar service is
 * built immediately from the plugin's content directory and registered as a single instance. The
 * importer, day-view loader and activity fetcher are singletons, while the add-timeline view model
 * is transient, so each request gets a new one.
 */
using ClientPlugins.Timelines.GoogleCalendar.Wizard;
using ManicTime;
using ManicTime.GoogleCalendar;
using Microsoft.Extensions.DependencyInjection;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;

namespace ClientPlugins.Timelines.GoogleCalendar;

public class GoogleCalendarPluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public GoogleCalendarPluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton(new GoogleCalendarService(_pluginContext.ContentDir));
        services.AddSingleton<GoogleCalendarImporter>();
        services.AddSingleton<GoogleCalendarDayViewLoader>();
        services.AddSingleton<GoogleCalendarActivityFetcher>();
        services.AddTransient<AddGoogleCalendarTimelineViewModel>();
    }
}
