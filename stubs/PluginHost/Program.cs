// The start: loads the plugins through the host stand-in's loader and runs one job (see README).
using System.Globalization;
using System.Reflection;
using Finkit.ManicTime.Shared.AppSettings;
using Host;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;

string? settingsFile = null;
var rest = new List<string>();
for (var i = 0; i < args.Length; i++)
{
    if (args[i] == "--settings")
        settingsFile = args[++i];
    else if (args[i] == "--desktop")
        Desktop.Load(args[++i]);
    else
        rest.Add(args[i]);
}

if (rest.Count == 0)
{
    Console.Error.WriteLine("usage: PluginHost [--settings s.json] [--desktop d.json] <command> ... (see README)");
    return 2;
}

using var loader = PluginLoader.Load(PluginLoader.FindPluginAssemblies(AppContext.BaseDirectory), new GlobalAppSettings(settingsFile));
var command = rest[0];
var arguments = rest.Skip(1).ToArray();
switch (command)
{
    case "plugins":
        ListPlugins();
        break;
    case "document":
        FindDocuments(arguments[0], int.Parse(arguments[1]), int.Parse(arguments[2]), ParseHandle(arguments[3]));
        break;
    case "status":
        var status = loader.GetApplicationStatus(new ActiveProcess { ProcessName = arguments[0], ProductMajorPart = int.Parse(arguments[1]) }, ParseHandle(arguments[2]));
        Console.WriteLine(status?.ToString() ?? "none");
        break;
    default:
        Console.Error.WriteLine($"unknown command: {command}");
        return 2;
}
return 0;

void ListPlugins()
{
    foreach (var plugin in loader.Plugins)
    {
        Console.WriteLine(plugin.Assembly.GetName().Name);
        foreach (var instance in plugin.Instances)
            Console.WriteLine($"  plugin {instance.GetType().Name}");
        foreach (var service in plugin.Services)
        {
            var implementation = service.ImplementationType ?? service.ImplementationInstance?.GetType();
            var attribute = implementation?.GetCustomAttribute<DocumentRetreiverAttribute>();
            Console.WriteLine($"  service {service.ServiceType.Name}: {implementation?.Name ?? "(factory)"}" +
                (attribute == null ? "" : $" (cache {attribute.DocumentCacheOption}, call order {attribute.CallOrder})"));
        }
    }
}

void FindDocuments(string processName, int majorVersion, int processId, nint windowHandle)
{
    string? title;
    while ((title = Console.ReadLine()) != null)
    {
        var application = new ApplicationInfo
        {
            ProcessName = processName,
            ProductMajorPart = majorVersion,
            ProcessId = processId,
            WindowHandle = windowHandle,
            WindowTitle = title,
        };
        try
        {
            var document = loader.GetDocument(application);
            Console.WriteLine(document == null ? "none" : $"{document.DocumentGroupName}\t{document.DocumentName}\t{document.DocumentType}");
        }
        catch (Exception e)
        {
            Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
        }
    }
}

static nint ParseHandle(string text) => text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
    ? nint.Parse(text[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture)
    : nint.Parse(text, CultureInfo.InvariantCulture);
