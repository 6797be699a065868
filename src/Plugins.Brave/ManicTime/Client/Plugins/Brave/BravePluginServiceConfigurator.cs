using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Plugins.Brave;

namespace ManicTime.Client.Plugins.Brave;

/// <summary>
/// Configures services of the plugin.
/// </summary>
public class BravePluginServiceConfigurator : IServiceConfigurator
{
    /// <inheritdoc />
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddSingleton<IDocumentRetreiver, Brave88UrlRetreiver>();
        services.AddSingleton<IDocumentRetreiver, Brave116UrlRetreiver>();
        services.AddSingleton<IApplicationStatusProvider, BraveApplicationStatusProvider>();
    }
}
