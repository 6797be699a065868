// The host's part of loading plugins, for the start and the tests: configurators, the service container, plugins.
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins.Loaders;
using Finkit.ManicTime.Client.Timelines.Messaging;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Common.Servers.Repositories;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Helpers;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Handlers.StatusTracking;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Host
{
    /// <summary>One plugin assembly: its context, what its configurators registered and the plugins created from it.</summary>
    public record LoadedPlugin(Assembly Assembly, PluginContext Context, List<ServiceDescriptor> Services, List<object> Instances);

    public sealed class PluginLoader : IDisposable
    {
        private PluginLoader(GlobalAppSettings settings, Registry registry, List<LoadedPlugin> plugins, ServiceProvider services)
        {
            Settings = settings;
            Registry = registry;
            Plugins = plugins;
            Services = services;
        }

        public GlobalAppSettings Settings { get; }
        public Registry Registry { get; }
        public IReadOnlyList<LoadedPlugin> Plugins { get; }
        public ServiceProvider Services { get; }

        /// <summary>The plugin assemblies in a folder: those whose name holds "Plugins.".</summary>
        public static IEnumerable<Assembly> FindPluginAssemblies(string folder) =>
            Directory.GetFiles(folder, "*Plugins.*.dll").Order().Select(Assembly.LoadFrom);

        public static PluginLoader Load(IEnumerable<Assembly> assemblies, GlobalAppSettings settings)
        {
            var registry = new Registry();
            var services = new ServiceCollection();
            services.AddSingleton(settings);
            services.AddSingleton<ITimelineTypeRegistry>(registry);
            services.AddSingleton<ISourceTypeRegistry>(registry);
            services.AddSingleton<ITimelineFactory>(registry);
            services.AddSingleton<ITimelineEntityFactory>(registry);
            services.AddSingleton<ITranslator>(registry);
            services.AddSingleton<TimelinesMessageClient>();
            services.AddSingleton<IPE, PasswordProtection>();
            services.AddLogging(logging => logging.AddConsole(o => o.LogToStandardErrorThreshold = LogLevel.Trace));

            var dataDir = settings.GetSnapshot().DataDir();
            var plugins = new List<LoadedPlugin>();
            foreach (var assembly in assemblies)
            {
                var name = assembly.GetName().Name!;
                var context = new PluginContext(name, Path.GetDirectoryName(assembly.Location)!, Path.Combine(dataDir, "Plugins", name), registry);
                var plugin = new LoadedPlugin(assembly, context, new(), new());
                foreach (var type in LoadableTypes(assembly).Where(t => t.IsClass && !t.IsAbstract && typeof(IServiceConfigurator).IsAssignableFrom(t)))
                {
                    var before = services.Count;
                    var constructor = type.GetConstructors().Single();
                    var configurator = (IServiceConfigurator)constructor.Invoke(constructor.GetParameters().Select(_ => (object)context).ToArray());
                    configurator.ConfigureServices(services);
                    plugin.Services.AddRange(services.Skip(before));
                }
                plugins.Add(plugin);
            }

            var provider = services.BuildServiceProvider();
            var loader = new PluginLoader(settings, registry, plugins, provider);
            foreach (var plugin in plugins)
            {
                foreach (var type in LoadableTypes(plugin.Assembly).Where(t => t.GetCustomAttribute<PluginAttribute>() != null))
                {
                    var constructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
                    var instance = constructor.Invoke(loader.Arguments(constructor, plugin.Context));
                    plugin.Instances.Add(instance);
                    foreach (var method in type.GetMethods().Where(m => m.GetCustomAttribute<DynamicTimelineAttribute>() != null))
                    {
                        var timelineType = (TimelineType)method.Invoke(instance, loader.Arguments(method, plugin.Context))!;
                        registry.RegisterTimeline(timelineType);
                        if (timelineType.CreateTimeline != null)
                            registry.RegisterTimelineFactory(timelineType.TypeName, timelineType.CreateTimeline);
                    }
                }
            }
            return loader;
        }

        /// <summary>
        /// A timeline from a JSON file, through the factory registered for its source type:
        /// {"sourceTypeName", "displayName", "timelineKey", "properties": {...}}.
        /// </summary>
        public Timeline LoadTimeline(string file)
        {
            var json = JsonNode.Parse(File.ReadAllText(file))!;
            var sourceTypeName = (string)json["sourceTypeName"]!;
            var timeline = Registry.Create(sourceTypeName, sourceTypeName);
            timeline.DisplayName = (string?)json["displayName"];
            timeline.TimelineKey = (string?)json["timelineKey"];
            foreach (var (name, value) in json["properties"]?.AsObject() ?? new JsonObject())
            {
                // Text and flags are stored as such; other values are converted when a property reads them.
                var element = JsonSerializer.SerializeToElement(value);
                timeline.Properties[name] = element.ValueKind switch
                {
                    JsonValueKind.String => element.GetString()!,
                    JsonValueKind.True or JsonValueKind.False => element.GetBoolean(),
                    _ => element,
                };
            }
            return timeline;
        }

        /// <summary>
        /// Loads from..to for timelines of one source type through its day-view loader, in one call, as the day view
        /// does: each timeline's result, or the error it was reported with.
        /// </summary>
        public Dictionary<Timeline, (DayViewLoadResult? Result, Exception? Error)> LoadDay(Timeline[] timelines, DateTime from, DateTime to)
        {
            var results = new Dictionary<Timeline, (DayViewLoadResult? Result, Exception? Error)>();
            Registry.DayViewLoaders[timelines[0].SourceTypeName].BeginLoad(timelines.ToDictionary(t => t, t => (object)t.Timestamp), from, to, (loaded, error) =>
            {
                lock (results)
                    foreach (var (timeline, result) in loaded)
                        results[timeline] = (result, error);
            });
            // An exception that escapes the loader's work item is no result: it is thrown here.
            ThreadHelper.WaitForWorkItems();
            return results;
        }

        /// <summary>The document of the first registered retriever, in call order, that tells one.</summary>
        public DocumentInfo? GetDocument(ApplicationInfo application) =>
            Services.GetServices<IDocumentRetreiver>()
                .OrderBy(r => r.GetType().GetCustomAttribute<DocumentRetreiverAttribute>()?.CallOrder ?? 0)
                .Select(r => r.GetDocument(application))
                .FirstOrDefault(d => d != null);

        /// <summary>The first status the registered status providers tell.</summary>
        public ApplicationStatus? GetApplicationStatus(ActiveProcess process, nint windowHandle) =>
            Services.GetServices<IApplicationStatusProvider>()
                .Select(p => p.GetApplicationStatus(process, windowHandle))
                .FirstOrDefault(s => s != null);

        /// <summary>Disposes the plugins, then the services.</summary>
        public void Dispose()
        {
            foreach (var instance in Plugins.SelectMany(p => p.Instances).OfType<IDisposable>())
                instance.Dispose();
            Services.Dispose();
        }

        private object[] Arguments(MethodBase method, PluginContext context) =>
            method.GetParameters().Select(p => Resolve(p.ParameterType, context)).ToArray();

        /// <summary>The plugin's own context, a factory for a Func, else the service.</summary>
        private object Resolve(Type type, PluginContext context)
        {
            if (type == typeof(PluginContext))
                return context;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Func<>))
                return GetType().GetMethod(nameof(Factory), BindingFlags.NonPublic | BindingFlags.Instance)!
                    .MakeGenericMethod(type.GetGenericArguments()[0]).Invoke(this, [context])!;
            return Services.GetRequiredService(type);
        }

        private Func<T> Factory<T>(PluginContext context) => () => (T)Resolve(typeof(T), context);

        /// <summary>The types of the assembly that load here (views need WPF, which runs on Windows only).</summary>
        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null)!;
            }
        }
    }
}
