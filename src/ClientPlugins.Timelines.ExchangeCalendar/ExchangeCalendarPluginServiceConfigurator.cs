/*
 * Registers the plugin's services with the dependency-injection container. Office365Authentication
 * keeps token-cache bytes in a field, and Office365Credentials holds the stored credentials, so as
 * singletons every consumer shares one instance of each. The wizard view model is transient, so
 * each resolution gets a new instance.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using ManicTime;
using Microsoft.Extensions.DependencyInjection;

namespace ClientPlugins.Timelines.ExchangeCalendar;

public class ExchangeCalendarPluginServiceConfigurator : IServiceConfigurator
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<Office365Authentication>();
        services.AddTransient<AddExchangeCalendarSourceTimelineViewModel>();
        services.AddSingleton<ManicTime.Office365Calendar.DataAccessApi>();
        services.AddSingleton<ExchangeCalendarDayViewLoader>();
        services.AddSingleton<Office365CalendarService>();
        services.AddSingleton<Office365Credentials>();
        services.AddSingleton<ExchangeCalendarActivityFetcher>();
    }
}
