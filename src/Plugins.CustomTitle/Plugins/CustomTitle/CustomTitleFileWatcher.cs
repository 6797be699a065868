using System;
using System.IO;
using Finkit.ManicTime.Shared.Logging;

namespace Plugins.CustomTitle
{
    /// <summary>
    /// This class monitors file changes.
    /// Goal is to fire event when a file is updated (overwritten) using different file
    /// or some editing software ("transacted" file save).
    /// </summary>
    public class CustomTitleFileWatcher
    {

        /// <summary>
        /// Creates instance of the file watcher.
        /// </summary>
        /// <param name="path">Full path to the file.</param>
        public CustomTitleFileWatcher(string path)
        {
            _path = path;

            // get directory name of the full path
            _directory = Path.GetDirectoryName(path)!;

            // get file name out of the full path
            _fileName = Path.GetFileName(path)!;

            // watch the parent directory of the file's directory
            _mainWatcherPath = Path.GetDirectoryName(_directory)!;
        }

        #region public

        /// <summary>
        /// Event that is fired when the file is "changed".
        /// </summary>
        public event EventHandler Changed = delegate
        {
        };

        /// <summary>
        /// Starts the file watcher.
        /// </summary>
        public void Start()
        {
            lock (_syncLock)
            {
                // Any earlier watchers are disposed first, so calling Start twice never leaves
                // duplicate handlers attached.
                Stop();

                try
                {                    
                    // The file name is used as the filter together with IncludeSubdirectories, so
                    // a file of the same name in any subfolder raises events. The handler then
                    // keeps only the exact path.
                    _mainWatcher = new FileSystemWatcher(_mainWatcherPath, _fileName);
                    _mainWatcher.IncludeSubdirectories = true;
                    _mainWatcher.EnableRaisingEvents = true;
                    _mainWatcher.Created += OnWatchedFileUpdated;
                    _mainWatcher.Changed += OnWatchedFileUpdated;
                    _mainWatcher.Deleted += OnWatchedFileUpdated;
                    _mainWatcher.Renamed += OnWatchedFileUpdated;

                    // This second watcher has no filter, so it sees folder renames, which the name
                    // filter would drop.
                    _altnWatcher = new FileSystemWatcher(_mainWatcherPath);
                    _altnWatcher.IncludeSubdirectories = true;
                    _altnWatcher.EnableRaisingEvents = true;
                    _altnWatcher.Renamed += OnWatchedDirectoryRenamed;
                }
                catch (Exception exc)
                {
                    // If creation fails, the error is only logged, and any watcher already
                    // assigned stays in place until Stop.
                    ApplicationLog.WriteError(exc);
                }
            }
        }

        /// <summary>
        /// Stops the file watcher.
        /// </summary>
        public void Stop()
        {
            lock (_syncLock)
            {
                if (_mainWatcher != null)
                {
                    // Events are disabled before handlers are detached and the watcher is
                    // disposed, so no new callbacks begin during teardown.
                    _mainWatcher.EnableRaisingEvents = false;
                    _mainWatcher.Created -= OnWatchedFileUpdated;
                    _mainWatcher.Changed -= OnWatchedFileUpdated;
                    _mainWatcher.Deleted -= OnWatchedFileUpdated;
                    _mainWatcher.Renamed -= OnWatchedFileUpdated;
                    _mainWatcher.Dispose();
                    _mainWatcher = null;
                }

                if (_altnWatcher != null)
                {
                    _altnWatcher.EnableRaisingEvents = false;
                    _altnWatcher.Renamed -= OnWatchedDirectoryRenamed;
                    _altnWatcher.Dispose();
                    _altnWatcher = null;
                }
            }
        }

        #endregion

        #region private

        private void OnWatchedFileUpdated(object sender, FileSystemEventArgs args)
        {
            // raise Changed event for the watched file
            var changed = false;
            lock (_syncLock)
            {
                // Events that arrive after Stop find a null watcher under the lock and are
                // ignored.
                if (_mainWatcher != null)
                {
                    // Created, Deleted and Renamed events all count as changes. Paths are compared
                    // without regard to case.
                    if (string.Compare(args.FullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        changed = true;
                    }
                }
            }

            // Raised outside the lock: a handler that takes its own lock, under which Stop is
            // called, would otherwise wait for Stop while Stop waits for this event.
            if (changed)
            {
                RaiseChanged();
            }
        }

        private void OnWatchedDirectoryRenamed(object sender, RenamedEventArgs args)
        {
            // watched directory is renamed, we need to raise Changed event
            if (string.Compare(args.OldFullPath, _directory, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(args.FullPath, _fileName)) ||
                string.Compare(args.FullPath, _directory, StringComparison.OrdinalIgnoreCase) == 0 && File.Exists(Path.Combine(args.FullPath, _fileName)) || 
                string.Compare(args.OldFullPath, _path, StringComparison.OrdinalIgnoreCase) == 0)
            {
                RaiseChanged();
            }
        }

        private void RaiseChanged()
        {
            // This never throws on a null delegate, because the event starts with an empty handler
            // and unsubscribing can't remove it.
            Changed(this, EventArgs.Empty);
        }

        // object we lock to serialize starting, stopping and handling of main watcher events
        private readonly object _syncLock = new object();

        // the second "altn" file watcher which monitors directory up in the hierarchy so that 
        // we would receive notification if the directory containing the watched file was renamed.
        private FileSystemWatcher? _altnWatcher = null;

        // the main file watcher
        private FileSystemWatcher? _mainWatcher = null;

        // the directory full path watched by the "altn" watcher
        private readonly string _mainWatcherPath;

        // the full path of the directory containing the watched file
        private readonly string _directory;

        // the file name (without path) we watch in the directory
        private readonly string _fileName;

        // the full path to the watched file
        private readonly string _path;
        #endregion


    }
}
