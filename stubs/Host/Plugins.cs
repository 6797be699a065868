// Stand-in for the host application's plugin contracts: configurators, plugin attributes and the plugin context.
using Finkit.ManicTime.Client;
using Finkit.ManicTime.Plugins.Timelines;
using Microsoft.Extensions.DependencyInjection;

namespace ManicTime
{
    /// <summary>Adds a plugin's services to the host's container.</summary>
    public interface IServiceConfigurator
    {
        void ConfigureServices(IServiceCollection services);
    }
}

namespace Finkit.ManicTime.Shared.Plugins
{
    /// <summary>Marks a class the host creates when it loads the plugin.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginAttribute : Attribute
    {
    }

    /// <summary>Marks a plugin method that returns a timeline type for the host to register.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class DynamicTimelineAttribute : Attribute
    {
    }
}

namespace Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager
{
    /// <summary>What the host tells a plugin about itself.</summary>
    public class PluginContext
    {
        private readonly ITranslator translator;

        public PluginContext(string spec, string assemblyDir, string contentDir, ITranslator translator)
        {
            Spec = spec;
            AssemblyDir = assemblyDir;
            ContentDir = contentDir;
            this.translator = translator;
        }

        /// <summary>The plugin's name, which its timeline types carry.</summary>
        public string Spec { get; }

        /// <summary>The folder the plugin assembly was loaded from.</summary>
        public string AssemblyDir { get; }

        /// <summary>The plugin's own folder under the host's data folder.</summary>
        public string ContentDir { get; }

        public ITranslator GetTranslator() => translator;

        public TimelineType CreateTimelineType(string typeName, Func<Timeline> createTimeline, Func<string> getName, string role) =>
            new TimelineType(Spec, typeName, getName, createTimeline, role);
    }
}
