// The start: loads the plugins through the host stand-in's loader and runs one job (see README).
using System.Globalization;
using System.Reflection;
using ClientPlugins.Timelines.ExchangeCalendar;
using ClientPlugins.Timelines.GoogleCalendar;
using ClientPlugins.Timelines.OutlookCalendar;
using Finkit.ManicTime.Plugins;
using Finkit.ManicTime.Plugins.Activities;
using Finkit.ManicTime.Plugins.Groups;
using Finkit.ManicTime.Plugins.Timelines;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.DayStartShifting;
using Finkit.ManicTime.Shared.ManicTimeGrammar;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Util.Store;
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
try
{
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
        case "activities":
            var timeline = LoadTimeline(arguments[0]);
            var activities = loader.Registry.ActivityFetchers[timeline.SourceTypeName]
                .Enumerate(timeline, DayNumber(arguments[1]), DayNumber(arguments[2]), "", DefaultNodeBehavior.Expanded);
            foreach (var activity in activities)
                PrintActivity(activity);
            break;
        case "day":
            LoadDay(DayNumber(arguments[0]), arguments.Skip(1).Select(LoadTimeline).ToArray());
            break;
        case "exchange-import":
            var exchangeTimeline = (ExchangeCalendarTimeline)LoadTimeline(arguments[0]);
            var dayStartShift = loader.Settings.GetSnapshot().GetDayStartShift();
            var exchangeDay = DayNumber(arguments[1]);
            var entities = loader.Services.GetRequiredService<ITimelineEntityFactory>();
            // The host's password protection is not here: the stored password is passed as it is.
            var events = ExchangeCalendarImporter.GetEvents(exchangeTimeline, () => entities.Create<Group>(exchangeTimeline), () => entities.Create<Activity>(exchangeTimeline),
                exchangeDay.AsStartDateTime(dayStartShift), exchangeDay.AsEndDateTime(dayStartShift), loader.Services.GetRequiredService<Office365CalendarService>(), password => password, dayStartShift);
            foreach (var activity in events.OrderBy(a => a.StartTime))
                PrintActivity(activity);
            break;
        case "google-signin":
            // The sign-in stand-in: a fresh token response, stored as a finished sign-in stores it.
            var contentDir = loader.Plugins.Single(p => p.Assembly == typeof(GoogleCalendarService).Assembly).Context.ContentDir;
            new FileDataStore(contentDir, true).StoreAsync(arguments[0], new TokenResponse
            {
                AccessToken = Guid.NewGuid().ToString("N"),
                RefreshToken = Guid.NewGuid().ToString("N"),
                ExpiresInSeconds = 3600,
                IssuedUtc = DateTime.UtcNow,
            }).Wait();
            Console.WriteLine($"signed in: {arguments[0]}");
            break;
        case "outlook-folders":
            foreach (var folder in OutlookCalendarImporter.GetAllCalendarFolders())
                Console.WriteLine($"{folder.Name}\t{folder.Id}");
            break;
        default:
            Console.Error.WriteLine($"unknown command: {command}");
            return 2;
    }
}
catch (Exception e)
{
    Console.WriteLine($"error: {e.GetType().Name}: {e.Message}");
    return 1;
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
    var registry = loader.Registry;
    foreach (var type in registry.TimelineTypes.Values)
        Console.WriteLine($"timeline type {type.TypeName} of {type.Spec}: {type.GetDefaultDisplayName()}" +
            (registry.TimelineFactories.ContainsKey(type.TypeName) ? ", factory" : "") + (type.AllowMultipleInstances ? ", multiple instances" : "") +
            string.Concat(registry.EntityFactories.GetValueOrDefault(type.TypeName, []).Select(f => $", entity {f.Type.Name}")));
    foreach (var source in registry.SourceTypes.Values)
        Console.WriteLine($"source type {source.SourceTypeName}: {source.Name}" +
            (registry.AddTimelinePages.TryGetValue(source.SourceTypeName, out var page) ? $", page {page.Method.ReturnType.Name}" : "") +
            (registry.ActivityFetchers.TryGetValue(source.SourceTypeName, out var fetcher) ? $", fetcher {fetcher.GetType().Name}" : "") +
            (registry.DayViewLoaders.TryGetValue(source.SourceTypeName, out var dayLoader) ? $", day-view loader {dayLoader.GetType().Name}" : ""));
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

// The sign-in stand-in for Office 365: a timeline that holds an access token gives its credentials, as a finished sign-in does.
Timeline LoadTimeline(string file)
{
    var timeline = loader.LoadTimeline(file);
    if (timeline is ExchangeCalendarTimeline { AccessToken: not null } exchangeCalendarTimeline)
        loader.Services.GetRequiredService<Office365Credentials>().SetGlobalCredentialsFromTimelineOptions(exchangeCalendarTimeline);
    return timeline;
}

void LoadDay(int day, Timeline[] timelines)
{
    var shift = loader.Settings.GetSnapshot().GetDayStartShift();
    var results = loader.LoadDay(timelines, day.AsStartDateTime(shift), day.AsEndDateTime(shift));
    foreach (var timeline in timelines)
    {
        Console.WriteLine($"== {timeline.DisplayName}");
        var (result, error) = results[timeline];
        if (result == null)
            Console.WriteLine($"error: {error?.GetType().Name}: {error?.Message}");
        else
            foreach (var activity in result.Activities.OrderBy(a => a.StartTime))
                PrintActivity(activity);
    }
}

static void PrintActivity(Activity activity) =>
    Console.WriteLine($"{activity.StartTime:yyyy-MM-dd HH:mm:ss}\t{activity.EndTime:yyyy-MM-dd HH:mm:ss}\t{activity.Group?.DisplayName}\t{activity.DisplayName ?? activity.Description}");

static int DayNumber(string day) => DateOnly.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture).DayNumber;

static nint ParseHandle(string text) => text.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
    ? nint.Parse(text[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture)
    : nint.Parse(text, CultureInfo.InvariantCulture);
