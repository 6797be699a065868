// Stand-in for the host application's registries of timeline types, source types, pages, fetchers and day-view loaders.
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Client.ActivityTimelines;
using Finkit.ManicTime.Client.Plugins;
using Finkit.ManicTime.Client.Plugins.Loaders;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Common;
using Finkit.ManicTime.Plugins.Timelines;

namespace Finkit.ManicTime.Client
{
    public interface ITranslator
    {
        string GetTranslation(string key);
    }
}

namespace Finkit.ManicTime.Common
{
    /// <summary>Creates a timeline through the factory registered for its type.</summary>
    public interface ITimelineFactory
    {
        Timeline Create(string sourceTypeName, string timelineTypeName);
    }
}

namespace Finkit.ManicTime.Client.ActivityTimelines
{
    public interface ITimelineTypeRegistry
    {
        void RegisterTimeline(TimelineType timelineType);
        void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline);
        void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> createEntity) where T : class;
    }
}

namespace Finkit.ManicTime.Client.Plugins.Loaders
{
    /// <summary>A source of timelines, shown where the user adds a timeline.</summary>
    public class SourceType
    {
        private readonly Func<string> getName;
        private Func<string>? getDescription;

        public SourceType(string sourceTypeName, Func<string> getName, int order)
        {
            SourceTypeName = sourceTypeName;
            this.getName = getName;
            Order = order;
        }

        public string SourceTypeName { get; }
        public int Order { get; }
        public string? HelpTopic { get; private set; }
        public string? Icon32Path { get; private set; }
        public string Name => getName();
        public string? Description => getDescription?.Invoke();

        public SourceType WithHelpTopic(string helpTopic)
        {
            HelpTopic = helpTopic;
            return this;
        }

        public SourceType WithIcon32Path(string icon32Path)
        {
            Icon32Path = icon32Path;
            return this;
        }

        public SourceType WithGetDescription(Func<string> getDescription)
        {
            this.getDescription = getDescription;
            return this;
        }
    }

    public interface ISourceTypeRegistry
    {
        void RegisterSourceType(SourceType sourceType);
        void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel);
        void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher);
        void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader);
    }
}

namespace Host
{
    /// <summary>Keeps what the plugins register, and creates timelines and their entities from it.</summary>
    public class Registry : ITimelineTypeRegistry, ISourceTypeRegistry, ITimelineFactory, Finkit.ManicTime.Plugins.ITimelineEntityFactory, ITranslator
    {
        public Dictionary<string, TimelineType> TimelineTypes { get; } = new();
        public Dictionary<string, Func<Timeline>> TimelineFactories { get; } = new();
        public Dictionary<string, List<(Type Type, Func<object> Create)>> EntityFactories { get; } = new();
        public Dictionary<string, SourceType> SourceTypes { get; } = new();
        public Dictionary<string, Func<object>> AddTimelinePages { get; } = new();
        public Dictionary<string, IActivityFetcher> ActivityFetchers { get; } = new();
        public Dictionary<string, IDayViewLoader> DayViewLoaders { get; } = new();

        public void RegisterTimeline(TimelineType timelineType) => TimelineTypes[timelineType.TypeName] = timelineType;

        public void RegisterTimelineFactory(string timelineTypeName, Func<Timeline> createTimeline) => TimelineFactories[timelineTypeName] = createTimeline;

        public void RegisterTimelineEntityFactory<T>(string timelineTypeName, Func<T> createEntity) where T : class
        {
            if (!EntityFactories.TryGetValue(timelineTypeName, out var factories))
                EntityFactories[timelineTypeName] = factories = new();
            factories.Add((typeof(T), createEntity));
        }

        public void RegisterSourceType(SourceType sourceType) => SourceTypes[sourceType.SourceTypeName] = sourceType;

        public void RegisterAddTimelineViewModelFactory(string sourceTypeName, Func<object> createViewModel) => AddTimelinePages[sourceTypeName] = createViewModel;

        public void RegisterActivityFetcher(string sourceTypeName, IActivityFetcher activityFetcher) => ActivityFetchers[sourceTypeName] = activityFetcher;

        public void RegisterDayViewLoader(string sourceTypeName, IDayViewLoader dayViewLoader) => DayViewLoaders[sourceTypeName] = dayViewLoader;

        public Timeline Create(string sourceTypeName, string timelineTypeName)
        {
            if (!TimelineFactories.TryGetValue(timelineTypeName, out var create))
                throw new InvalidOperationException($"No timeline factory is registered for {timelineTypeName}.");
            var timeline = create();
            timeline.SourceTypeName = sourceTypeName;
            return timeline;
        }

        /// <summary>The entity from the factory registered for the timeline's type that makes a T, else a plain T.</summary>
        public T Create<T>(Timeline timeline) where T : class
        {
            var factory = EntityFactories.GetValueOrDefault(timeline.TypeName)?.FirstOrDefault(f => typeof(T).IsAssignableFrom(f.Type));
            return factory is { Create: { } create } ? (T)create() : Activator.CreateInstance<T>();
        }

        /// <summary>The host's translations are not here: a key stands for its own text.</summary>
        public string GetTranslation(string key) => key;
    }
}
