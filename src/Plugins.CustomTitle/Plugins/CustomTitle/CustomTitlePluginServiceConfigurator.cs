/*
 * Registers one JumpListRecentFileRetriever and one CustomTitleRetreiver, built from the plugin
 * context directories, as singletons. The title retriever is registered under its own type and
 * IDocumentRetreiver, so both resolve to one instance.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.CustomTitle;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using Microsoft.Extensions.DependencyInjection;
using ManicTime;

namespace Plugins.CustomTitle;

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
	readonly PluginContext pluginContext;

	public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
	{
		this.pluginContext = pluginContext;
	}

	public void ConfigureServices(IServiceCollection services)
	{
		// Created eagerly so the title retriever and the plugin share this instance.
		var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();

		_ = services.AddSingleton(jumpListRecentFileRetriever);
		var customTitleRetreiver = new CustomTitleRetreiver(pluginContext.AssemblyDir, pluginContext.ContentDir, jumpListRecentFileRetriever);
		_ = services.AddSingleton(customTitleRetreiver);
		_ = services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
	}
}
