// Stand-in for the host application's settings: read from a JSON file (data folder, day start shift, named settings).
using System.IO;
using System.Text.Json;
using System.Text.Json.Nodes;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;

namespace Finkit.ManicTime.Shared.AppSettings
{
    public interface IGlobalAppSettingsSnapshot
    {
        /// <summary>The named setting, or the type's default when it is not set.</summary>
        T Get<T>(string name);
    }

    /// <summary>
    /// The host's settings. The file holds one JSON object: "DataDir", "DayStartShift" (hh:mm:ss) and any named setting.
    /// </summary>
    public class GlobalAppSettings
    {
        private readonly string? settingsFile;
        private readonly List<Action<IGlobalAppSettingsSnapshot>> subscribers = new();
        private JsonObject values;

        public GlobalAppSettings(string? settingsFile)
        {
            this.settingsFile = settingsFile;
            values = Read(settingsFile);
        }

        /// <summary>The settings as they are now; with reload, read again from the file (or from another settings file).</summary>
        public IGlobalAppSettingsSnapshot GetSnapshot(string? file = null, bool reload = false)
        {
            lock (subscribers)
            {
                if (file != null)
                    return new Snapshot(Read(file));
                if (reload)
                    values = Read(settingsFile);
                return new Snapshot((JsonObject)values.DeepClone());
            }
        }

        /// <summary>Calls onChanged after each change; an exception it throws is logged, not passed on.</summary>
        public IDisposable SafeSubscribe(Action<IGlobalAppSettingsSnapshot> onChanged)
        {
            void Safe(IGlobalAppSettingsSnapshot snapshot)
            {
                try { onChanged(snapshot); }
                catch (Exception e) { ApplicationLog.WriteError(e); }
            }
            lock (subscribers)
                subscribers.Add(Safe);
            return new Subscription(() => { lock (subscribers) subscribers.Remove(Safe); });
        }

        /// <summary>Changes a setting, saves it to the settings file and tells the subscribers.</summary>
        public void Set(string name, object? value)
        {
            Action<IGlobalAppSettingsSnapshot>[] toCall;
            lock (subscribers)
            {
                values[name] = JsonSerializer.SerializeToNode(value);
                if (settingsFile != null)
                    File.WriteAllText(settingsFile, values.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                toCall = subscribers.ToArray();
            }
            var snapshot = GetSnapshot();
            foreach (var subscriber in toCall)
                subscriber(snapshot);
        }

        private static JsonObject Read(string? file) =>
            file != null && File.Exists(file) ? JsonNode.Parse(File.ReadAllText(file))!.AsObject() : new JsonObject();

        private sealed class Snapshot(JsonObject values) : IGlobalAppSettingsSnapshot
        {
            public T Get<T>(string name) => values[name] is { } node ? node.Deserialize<T>()! : default!;
        }

        private sealed class Subscription(Action unsubscribe) : IDisposable
        {
            public void Dispose() => unsubscribe();
        }
    }
}

namespace Finkit.ManicTime.Shared
{
    public static class AppSettingsSnapshotExtensions
    {
        /// <summary>The host's data folder; a "PluginHostData" folder in the temporary folder when the settings name none.</summary>
        public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) =>
            snapshot.Get<string>("DataDir") ?? Path.Combine(Path.GetTempPath(), "PluginHostData");
    }
}
