/*
 * Registers the Exchange calendar timeline and its source type with the host's registries, all
 * inside the plugin constructor, whose arguments the host supplies. The timeline type, its
 * timeline and entity factories, the add-timeline wizard, the activity fetcher and the day view
 * loader are all keyed by the same name string. The host can then create Exchange calendar
 * timelines and find the code that fills them.
 */
using ClientPlugins.Timelines.ExchangeCalendar.Wizard;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins.Loaders;
using Finkit.ManicTime.Client.Views;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using System;

namespace ClientPlugins.Timelines.ExchangeCalendar;

[Plugin]
public class ExchangeCalendarPlugin
{
	private const string TranslationKey = "ManicTime.Plugin.ExchangeCalendar.Name";

	public ExchangeCalendarPlugin(ITranslator translator, ITimelineTypeRegistry timelineTypeRegistry, ISourceTypeRegistry sourceTypeRegistry, PluginContext pluginContext, ExchangeCalendarDayViewLoader loader, Func<AddExchangeCalendarSourceTimelineViewModel> createAddExchangeCalendarSourceTimelineViewModel, ExchangeCalendarActivityFetcher exchangeCalendarActivityFetcher)
	{
		// Multiple instances are allowed, so a user can add several Exchange calendar timelines;
		// the name is translated each time it is requested.
		TimelineType timelineType = new TimelineType(pluginContext.Spec, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => translator.GetTranslation(TranslationKey)).WithAllowMultipleInstances(true);
		timelineTypeRegistry.RegisterTimeline(timelineType);
		// New timelines take the timeline type name for both string arguments and their default
		// display name from the type.
		timelineTypeRegistry.RegisterTimelineFactory(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new ExchangeCalendarTimeline(timelineType, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, ExchangeCalendarLoaderPluginConstants.TimelineTypeName, (Timeline t) => t.TimelineType.GetDefaultDisplayName()));
		// Activities on this timeline are created as SingleGroupActivity.
		timelineTypeRegistry.RegisterTimelineEntityFactory<SingleGroupActivity>(ExchangeCalendarLoaderPluginConstants.TimelineTypeName, () => new SingleGroupActivity());
		// The source type carries a help topic, an icon and a translated description shown when
		// adding a timeline.
		sourceTypeRegistry.RegisterSourceType(new SourceType(ExchangeCalendarLoaderPluginConstants.SourceTypeName, () => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendar.SourceTypeName"), 2).WithHelpTopic(WebTopics.HelpAddExchangeTimeline).WithIcon32Path("pack://application:,,,/ClientIcons;component/Images/sources/ExchangeCalendar_32.png")
			.WithGetDescription(() => translator.GetTranslation("ManicTime.Plugin.ExchangeCalendarPlugin.Description")));
		// The wizard view model, the fetcher and the day view loader are looked up by the source
		// type name.
		sourceTypeRegistry.RegisterAddTimelineViewModelFactory(ExchangeCalendarLoaderPluginConstants.SourceTypeName, createAddExchangeCalendarSourceTimelineViewModel);
		sourceTypeRegistry.RegisterActivityFetcher(ExchangeCalendarLoaderPluginConstants.SourceTypeName, exchangeCalendarActivityFetcher);
		sourceTypeRegistry.RegisterDayViewLoader(ExchangeCalendarLoaderPluginConstants.SourceTypeName, loader);
	}
}
