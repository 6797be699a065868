using System.Text.Json;
using Finkit.ManicTime.Shared.AppSettings;
using Host;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Tests;

/// <summary>A data folder and settings file of its own, and every plugin loaded through the loader as the start loads them.</summary>
public sealed class TestHost : IDisposable
{
    public TestHost(object? settings = null)
    {
        DataDir = Directory.CreateTempSubdirectory("plugins-tests").FullName;
        SettingsFile = Path.Combine(DataDir, "settings.json");
        var values = JsonSerializer.SerializeToNode(settings ?? new { })!.AsObject();
        values["DataDir"] = DataDir;
        File.WriteAllText(SettingsFile, values.ToJsonString());
        Settings = new GlobalAppSettings(SettingsFile);
        Loader = PluginLoader.Load(PluginLoader.FindPluginAssemblies(AppContext.BaseDirectory), Settings);
    }

    public string DataDir { get; }
    public string SettingsFile { get; }
    public GlobalAppSettings Settings { get; }
    public PluginLoader Loader { get; }

    public string ContentDir(string plugin) => Path.Combine(DataDir, "Plugins", plugin);

    /// <summary>The document the registered retrievers tell, as the start asks for it.</summary>
    public DocumentInfo? Document(string process, string title, int majorVersion = 1, int processId = 1, nint handle = 1) =>
        Loader.GetDocument(new ApplicationInfo { ProcessName = process, WindowTitle = title, ProductMajorPart = majorVersion, ProcessId = processId, WindowHandle = handle });

    public void Dispose()
    {
        Loader.Dispose();
        Directory.Delete(DataDir, true);
    }
}
