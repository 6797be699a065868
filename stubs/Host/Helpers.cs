// Stand-in for the host application's log, thread, IO, enumerable, colour and text helpers.
using System.IO;

namespace Finkit.ManicTime.Shared.Logging
{
    /// <summary>The host's log: written to standard error.</summary>
    public static class ApplicationLog
    {
        public static void WriteError(Exception exception) => Console.Error.WriteLine("error: " + exception);

        public static void WriteInfo(string format, params object[] args) => Console.Error.WriteLine("info: " + string.Format(format, args));
    }
}

namespace Finkit.ManicTime.Shared.Helpers
{
    public static class IOHelper
    {
        /// <summary>Runs the action, again after a short pause when it fails with an IOException (a file in use), at most five times.</summary>
        public static void PerformIOActionWithRetry(Action action)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    action();
                    return;
                }
                catch (IOException) when (attempt < 5)
                {
                    Thread.Sleep(100 * attempt);
                }
            }
        }
    }

    public static class ThreadHelper
    {
        private static readonly List<Task> workItems = new();

        /// <summary>Runs the action on a worker thread.</summary>
        public static void QueueUserWorkItem(Action action)
        {
            lock (workItems)
                workItems.Add(Task.Run(action));
        }

        /// <summary>Waits for the queued work items; an exception one of them threw is thrown here.</summary>
        public static void WaitForWorkItems()
        {
            Task[] items;
            lock (workItems)
            {
                items = workItems.ToArray();
                workItems.Clear();
            }
            Task.WaitAll(items);
        }
    }

    public static class EnumerableHelper
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T>? items) => items == null || !items.Any();

        public static void Each<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
                action(item);
        }
    }

    /// <summary>Colours are ints: 0xRRGGBB, or 0xAARRGGBB where an alpha is given.</summary>
    public static class ColorHelper
    {
        public static int RgbValuesToColor(int red, int green, int blue) => (red << 16) | (green << 8) | blue;

        /// <summary>"#RRGGBB" as 0xRRGGBB.</summary>
        public static int ToRgb(string color) => Convert.ToInt32(color.TrimStart('#'), 16) & 0xFFFFFF;

        /// <summary>"#RRGGBB" as an opaque 0xAARRGGBB.</summary>
        public static int ToArgb(string color) => unchecked((int)0xFF000000) | ToRgb(color);
    }

    public static class RandomColorGenerator
    {
        /// <summary>A colour (0xRRGGBB) picked from the text, the same for the same text every time.</summary>
        public static int GetRandomColor(string seed)
        {
            var hash = 2166136261;
            foreach (var c in seed)
                hash = (hash ^ c) * 16777619;
            var random = new Random((int)hash);
            return ColorHelper.RgbValuesToColor(random.Next(64, 224), random.Next(64, 224), random.Next(64, 224));
        }
    }

    public static class SharedDateTimeHelper
    {
        public static string FormatIso8601(this DateTimeOffset time) => time.ToString("o", System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace Finkit.ManicTime.Shared.Reporting.ActivityReport
{
    public static class ActivityReportActivityDisplayExtensions
    {
        /// <summary>The name, then the description on the next line when there is one.</summary>
        public static string GetPluginDetailsDescription(this string displayName, string description) =>
            string.IsNullOrEmpty(description) ? displayName : displayName + Environment.NewLine + description;

        public static string GetPluginTooltipDescription(this string displayName, string description) =>
            GetPluginDetailsDescription(displayName, description);
    }
}
