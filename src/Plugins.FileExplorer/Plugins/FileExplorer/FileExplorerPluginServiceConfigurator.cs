/*
 * Registers FileExplorerRetriever as the singleton IDocumentRetreiver, so the container builds one
 * instance and shares it with every consumer.
 */
using Microsoft.Extensions.DependencyInjection;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
namespace Plugins.FileExplorer;

public class FileExplorerPluginServiceConfigurator : IServiceConfigurator {
    public void ConfigureServices(IServiceCollection services) {
        services.AddSingleton<IDocumentRetreiver, FileExplorerRetriever>();
    }
}
