// Stand-in for the host application's timelines, activities, groups, folders and what plugins register for them.
using System.Collections.Concurrent;
using System.Text.Json;
using Finkit.ManicTime.Client.Views.DayView;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Folders;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.ManicTimeGrammar;

namespace Finkit.ManicTime.Plugins.Timelines
{
    /// <summary>A kind of timeline a plugin offers.</summary>
    public class TimelineType
    {
        private readonly Func<string> getName;

        public TimelineType(string spec, string typeName, Func<string> getName)
        {
            Spec = spec;
            TypeName = typeName;
            this.getName = getName;
        }

        internal TimelineType(string spec, string typeName, Func<string> getName, Func<Timeline> createTimeline, string role)
            : this(spec, typeName, getName)
        {
            CreateTimeline = createTimeline;
            Role = role;
        }

        public string Spec { get; }
        public string TypeName { get; }
        public string? Role { get; }
        public bool AllowMultipleInstances { get; private set; }

        /// <summary>Creates a timeline of this type, for a type made with PluginContext.CreateTimelineType.</summary>
        public Func<Timeline>? CreateTimeline { get; }

        public TimelineType WithAllowMultipleInstances(bool allowMultipleInstances)
        {
            AllowMultipleInstances = allowMultipleInstances;
            return this;
        }

        public string GetDefaultDisplayName() => getName();
    }

    /// <summary>A timeline: its settings live in the property bag.</summary>
    public class Timeline
    {
        private readonly Func<Timeline, string> getDefaultDisplayName;
        private string? displayName;

        public Timeline(TimelineType timelineType, string typeName, string genericTypeName, Func<Timeline, string> getDefaultDisplayName)
        {
            TimelineType = timelineType;
            TypeName = typeName;
            GenericTypeName = genericTypeName;
            this.getDefaultDisplayName = getDefaultDisplayName;
        }

        public TimelineType TimelineType { get; }
        public string TypeName { get; }
        public string GenericTypeName { get; }
        public string TimelineKey { get; set; }
        public string SourceTypeName { get; set; }
        public string SourceAddress { get; set; }
        public TimeSpan UpdateInterval { get; set; }
        public long Timestamp { get; set; }

        /// <summary>The timeline's colour, kept in the property bag.</summary>
        public int Color
        {
            get => GetPropertyValueOrDefault<int>(nameof(Color));
            set => Properties[nameof(Color)] = value;
        }

        public string DisplayName
        {
            get => displayName ?? getDefaultDisplayName(this);
            set => displayName = value;
        }

        public IDictionary<string, object> Properties { get; } = new ConcurrentDictionary<string, object>();

        /// <summary>The stored value as T (a value read from JSON is converted), or T's default when none is stored.</summary>
        protected T GetPropertyValueOrDefault<T>(string name) => Properties.TryGetValue(name, out var value) switch
        {
            false => default!,
            true when value is T typed => typed,
            true when value is JsonElement json => json.Deserialize<T>()!,
            _ => default!,
        };
    }
}

namespace Finkit.ManicTime.Plugins
{
    using Finkit.ManicTime.Plugins.Timelines;

    /// <summary>Creates the groups and activities of a timeline, through the factories its plugin registered.</summary>
    public interface ITimelineEntityFactory
    {
        T Create<T>(Timeline timeline) where T : class;
    }
}

namespace Finkit.ManicTime.Plugins.Commands
{
    /// <summary>Action roles of timeline types.</summary>
    public static class TimelineActionRoles
    {
        public const string CalendarLogType = "CalendarLog";
    }
}

namespace Finkit.ManicTime.Plugins.Groups
{
    public class Group
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string DisplayKey { get; set; }
        public int Color { get; set; }
    }
}

namespace Finkit.ManicTime.Plugins.Activities
{
    using Finkit.ManicTime.Plugins.Groups;

    public class Activity
    {
        public string SourceId { get; set; }
        public string DisplayName { get; set; }
        public string Description { get; set; }
        public string TooltipDescription { get; set; }
        public string DetailsDescription { get; set; }
        public Group Group { get; set; }
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool IsActive { get; set; } = true;
    }

    /// <summary>An activity that belongs to one group.</summary>
    public class SingleGroupActivity : Activity
    {
    }
}

namespace Finkit.ManicTime.Plugins.Folders
{
    public class Folder
    {
        public string DisplayName { get; set; }
    }
}

namespace Finkit.ManicTime.Shared.ManicTimeGrammar
{
    public enum DefaultNodeBehavior
    {
        Expanded,
        Collapsed,
    }
}

namespace Finkit.ManicTime.Client.Plugins
{
    /// <summary>Gives the activities of a timeline over a range of day numbers (days since 0001-01-01).</summary>
    public interface IActivityFetcher
    {
        IEnumerable<Activity> Enumerate(Timeline timeline, int startDate, int endDate, string query, DefaultNodeBehavior defaultNodeBehavior);
    }
}

namespace Finkit.ManicTime.Client.Views.DayView
{
    public class DayViewLoadResult
    {
        public DayViewLoadResult(Activity[] activities, Folder[] folders, object? timestamp)
        {
            Activities = activities;
            Folders = folders;
            Timestamp = timestamp;
        }

        public Activity[] Activities { get; }
        public Folder[] Folders { get; }
        public object? Timestamp { get; }
    }

    /// <summary>Loads the activities of a day for the day view; reports through onLoadComplete, a timeline with a null result and an exception when it failed.</summary>
    public interface IDayViewLoader
    {
        void BeginLoad(Dictionary<Timeline, object> timelinesWithTimestamps, DateTime fromLocalTime, DateTime toLocalTime,
            Action<Dictionary<Timeline, DayViewLoadResult>, Exception> onLoadComplete);
    }
}
