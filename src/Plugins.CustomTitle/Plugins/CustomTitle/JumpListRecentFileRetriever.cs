using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Finkit.ManicTime.Shared.Logging;
using JumpList.Automatic;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// Finds, in the user's automatic-destination jump lists, the most recently used file of a given name.
    /// </summary>
    public class JumpListRecentFileRetriever
    {
        // A file's jump list is written a little after the file opens, so a miss is asked again on
        // this many calls for the same document and process.
        private const int MaxTries = 5;

        private readonly object syncLock = new object();
        private readonly Dictionary<string, AutomaticDestinationWithTimestamp> destinations = new Dictionary<string, AutomaticDestinationWithTimestamp>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<Pair<string, int>, int> tries = new Dictionary<Pair<string, int>, int>();
        private volatile bool isEnabled;

        public bool IsEnabled => isEnabled;

        public void SetIsEnabled(bool enabled)
        {
            isEnabled = enabled;
        }

        /// <summary>
        /// The path of the most recently used file named <paramref name="name"/>, and whether no more
        /// tries are left for it: true once a path is found, or when the last try for this name and
        /// process missed.
        /// </summary>
        public (string path, bool retryExceeded) GetRecentFilePathDocument(string name, int processId)
        {
            lock (syncLock)
            {
                var key = new Pair<string, int>(name, processId);
                var path = FindRecentFilePath(name);
                if (path != null)
                {
                    tries.Remove(key);
                    return (path, true);
                }

                tries[key] = tries.TryGetValue(key, out var count) ? count + 1 : 1;
                return (null, tries[key] >= MaxTries);
            }
        }

        private string FindRecentFilePath(string name)
        {
            return LoadDestinations()
                .SelectMany(d => d.DestListEntries)
                .Where(e => string.Equals(GetFileName(e.Path), name, StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(e => e.LastModified)
                .Select(e => e.Path)
                .FirstOrDefault();
        }

        // Jump list paths are Windows paths, whatever machine reads them.
        private static string GetFileName(string path) => path.Substring(path.LastIndexOfAny(new[] { '\\', '/' }) + 1);

        /// <summary>
        /// The jump lists of the user's recent-items folder; a list is read again only when its file
        /// changed since it was last read.
        /// </summary>
        private IEnumerable<AutomaticDestination> LoadDestinations()
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Microsoft", "Windows", "Recent", "AutomaticDestinations");
            var files = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.automaticDestinations-ms") : Array.Empty<string>();
            foreach (var stale in destinations.Keys.Except(files, StringComparer.OrdinalIgnoreCase).ToArray())
                destinations.Remove(stale);

            foreach (var file in files)
            {
                var timestamp = File.GetLastWriteTimeUtc(file);
                if (!destinations.TryGetValue(file, out var destination) || destination.Timestamp != timestamp)
                {
                    try
                    {
                        destinations[file] = destination = new AutomaticDestinationWithTimestamp(JumpList.JumpList.LoadAutoJumplist(file), timestamp);
                    }
                    catch (Exception e)
                    {
                        // A list being written or not readable is skipped until it changes again.
                        ApplicationLog.WriteError(e);
                        continue;
                    }
                }
                yield return destination.AutomaticDestination;
            }
        }
    }
}
