/*
 * Turns a tracked application's window title into a document group and name, using tab-separated
 * regex rules read from a local and a common ini file. GetDocument picks the rules whose process
 * name matches, takes the group and name from capture groups or replacement patterns, and returns
 * the result of the first rule that yields a non-empty group. Results may be cached per
 * application in RecentFileCache, and when the jump-list retriever is enabled a recent file path
 * can replace the name. Rules load lazily; the first read of the local path also starts a file
 * watcher whose change event clears the rules so they reload on the next call.
 */
using Finkit.ManicTime.Shared.Logging;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Finkit.ManicTime.Shared.Helpers;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.None, CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        /// <summary>
        /// One parsed rules-file line; the patterns are regexes, the replacements are substitution
        /// strings such as "$1", and a null optional part means that column was absent or blank.
        /// </summary>
        private class Rule
        {
            public string ProcessName { get; set; }
            public string GroupPattern { get; set; }
            public string NamePattern { get; set; }
            public string GroupReplacement { get; set; }
            public string NameReplacement { get; set; }
        }

        /// <summary>
        /// Serialises GetDocument, watcher change events and Dispose, which all touch rules, the
        /// cache or the watcher.
        /// </summary>
        private readonly object DocumentLock = new();
        private readonly string rulesDirCommon;
        private readonly string rulesDirLocal;
        private readonly JumpListRecentFileRetriever jumpListRecentFileRetriever;
        private readonly RecentFileCache recentFileCache;

        private CustomTitleFileWatcher fileWatcher;
        private string rulesFileLocalPath;
        private string rulesFileCommonPath;
        private Rule[] rules;

        /// <summary>
        /// The field is assigned before Start runs, because Start reads this property again to
        /// build the watcher; with the field already set that read does not call Start a second
        /// time.
        /// </summary>
        private string RulesFileLocalPath
        {
            get
            {
                if (rulesFileLocalPath is null)
                {
                    rulesFileLocalPath = GetLocalRulesFilePath();
                    Start();
                }
                return rulesFileLocalPath;
            }
        }

        private string RulesFileCommonPath
        {
            get
            {
                return rulesFileCommonPath ??= GetCommonRulesFilePath();
            }
        }

        /// <summary>
        /// Rule has no Equals override, so Union keeps every parsed rule, local ones first, and
        /// local rules are therefore tried before common rules.
        /// </summary>
        private Rule[] Rules
        {
            get
            {
                return rules ??= GetRulesFromFile(RulesFileLocalPath).Union(GetRulesFromFile(RulesFileCommonPath)).ToArray();
            }
        }

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(rulesDirCommon, "CustomTitle.ini");
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(rulesDirLocal, "CustomTitleLocal.ini");
        }

        /// <summary>
        /// Only stores settings; no file is read and no watcher starts until the first GetDocument
        /// call reaches Rules.
        /// </summary>
        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir, JumpListRecentFileRetriever jumpListRecentFileRetriever)
        {
            this.rulesDirCommon = commonRulesDir;
            this.jumpListRecentFileRetriever = jumpListRecentFileRetriever;
            this.recentFileCache = new RecentFileCache();
            this.rulesDirLocal = localRulesDir;
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            lock (DocumentLock)
            {
                if (Rules != null)
                {
                    // A cached document for this application is returned before any rule is
                    // evaluated.
                    var document = recentFileCache.GetOrClearFromCache(application);

                    if (document != null)
                    {
                        return document;
                    }

                    foreach (var rule in Rules.Where(x => string.Equals(application.ProcessName, x.ProcessName, StringComparison.OrdinalIgnoreCase)))
                    {
                        string documentGroupName = "";
                        string documentName = "";

                        // With a replacement, the whole title is rewritten and the rule is skipped
                        // when the pattern matches nowhere; e.g. title "x - Foo", pattern "(.*) -
                        // Foo", replacement "$1" gives "x".
                        if (rule.GroupReplacement != null)
                        {
                            if (!TryMatchRegex(application.WindowTitle, rule.GroupPattern, rule.GroupReplacement, out documentGroupName))
                            {
                                continue;
                            }
                        }
                        else
                        {
                            // Without a replacement, the first capture group that is non-empty
                            // after trimming becomes the group; no match leaves it empty, so the
                            // check on group below moves on to the next rule.
                            var match = Regex.Match(application.WindowTitle, rule.GroupPattern);
                            if (match.Success && match.Groups.Count >= 2)
                            {
                                for (int i = 1; i < match.Groups.Count; i++)
                                {
                                    documentGroupName = match.Groups[i].ToString().Trim();
                                    if (!string.IsNullOrEmpty(documentGroupName))
                                    {
                                        break;
                                    }
                                }
                            }
                        }

                        // With no name pattern the name simply copies the group.
                        if (rule.NamePattern != null)
                        {
                            if (rule.NameReplacement != null)
                            {
                                if (!TryMatchRegex(application.WindowTitle, rule.NamePattern, rule.NameReplacement, out documentName))
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                var match = Regex.Match(application.WindowTitle, rule.NamePattern);
                                if (match.Success && match.Groups.Count >= 2)
                                {
                                    for (int i = 1; i < match.Groups.Count; i++)
                                    {
                                        documentName = match.Groups[i].ToString().Trim();
                                        if (!string.IsNullOrEmpty(documentName))
                                        {
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            documentName = documentGroupName;
                        }

                        // Only a non-empty group ends the search; otherwise the loop tries the
                        // next matching rule.
                        if (!string.IsNullOrEmpty(documentGroupName))
                        {
                            if (jumpListRecentFileRetriever.IsEnabled)
                            {
                                // A found path replaces the title-derived name.
                                var (path, retryExceeded) = jumpListRecentFileRetriever.GetRecentFilePathDocument(documentGroupName, application.ProcessId.Value);
                                
                                var _document = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = path ?? documentName,
                                    DocumentType = "customTitle"
                                };

                                // Caching happens only once the retriever reports retries
                                // exceeded, and then only if a path was found or
                                // CheckJumpListFileRetryExceeded(true) returns true; an uncached
                                // result lets the next call ask the jump list again.
                                if (retryExceeded)
                                {
                                    if (path != null || recentFileCache.CheckJumpListFileRetryExceeded(true))
                                    {
                                        recentFileCache.Cache(application, _document);
                                    }
                                }
                                document = _document;
                            }
                            else
                            {
                                // Without the jump list the result is always cached for this
                                // application.
                                document = new DocumentInfo
                                {
                                    DocumentGroupName = documentGroupName,
                                    DocumentName = documentName,
                                    DocumentType = "customTitle"
                                };
                                recentFileCache.Cache(application, document);
                            }
                            return document;
                        }
                    }
                }
            }

            // Reached when no rule applies to the process or none yields a non-empty group.
            return null;
        }

        /// <summary>
        /// Regex.Replace returns the input unchanged when nothing matches, so the evaluator counts
        /// its calls to tell a match from no match; every match in str is replaced, with
        /// $-references expanded by Match.Result.
        /// </summary>
        private bool TryMatchRegex(string str, string regex, string newStr, out string value)
        {
            int replaceCallCount = 0;
            string MatchEvaluator(Match m)
            {
                replaceCallCount++;
                return m.Result(newStr);
            }
            value = Regex.Replace(str, regex, MatchEvaluator);
            return replaceCallCount > 0;
        }

        /// <summary>
        /// Taking the lock keeps Stop from interleaving with a Start triggered inside GetDocument.
        /// </summary>
        public void Dispose()
        {
            lock (DocumentLock)
            {
                Stop();
            }
        }

        /// <summary>
        /// Stop runs first so an earlier watcher is stopped and its handler detached; any failure
        /// is logged and rules still load, just without reloading on change.
        /// </summary>
        private void Start()
        {
            try
            {
                Stop();
                fileWatcher = new CustomTitleFileWatcher(RulesFileLocalPath);
                fileWatcher.Start();
                fileWatcher.Changed += this.FileWatcher_Changed;
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
            }
        }

        private void Stop()
        {
            if (fileWatcher != null)
            {
                fileWatcher.Stop();
                fileWatcher.Changed -= FileWatcher_Changed;
                fileWatcher = null;
            }
        }

        /// <summary>
        /// Clearing rules makes the next GetDocument reread both files; entries already in
        /// recentFileCache stay as they are.
        /// </summary>
        private void FileWatcher_Changed(object sender, EventArgs e)
        {
            lock (DocumentLock)
            {
                rules = null;
            }
        }

        /// <summary>
        /// A missing file leaves content empty and yields an empty array; any exception is logged
        /// and also yields an empty array.
        /// </summary>
        private static Rule[] GetRulesFromFile(string path)
        {
            try
            {
                string content = "";
                IOHelper.PerformIOActionWithRetry(() =>
                {
                    if (File.Exists(path))
                    {
                        content = File.ReadAllText(path, Encoding.UTF8);
                    }
                });

                // Lines starting with '#' are comments, and a line needs a tab after a non-empty
                // first character; e.g. "notepad\t^(.*) - Notepad$" gives ProcessName "notepad",
                // that GroupPattern, and null for the other three columns.
                return content
                    .Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries)
                    .Where(x => !x.StartsWith("#") && x.IndexOf('\t') > 0)
                    .Select(x =>
                    {
                        // Columns are: process name, group pattern, name pattern, group
                        // replacement, name replacement.
                        var arr = x.Split('\t');
                        return new Rule
                        {
                            ProcessName = arr[ 0 ].Trim(),
                            GroupPattern = arr[ 1 ].Trim(),
                            NamePattern = GetRulePart(arr, 2),
                            GroupReplacement = GetRulePart(arr, 3),
                            NameReplacement = GetRulePart(arr, 4),
                        };
                    })
                    .ToArray();
            }
            catch (Exception ex)
            {
                ApplicationLog.WriteError(ex);
                return Array.Empty<Rule>();
            }
        }

        /// <summary>
        /// Returns null when the column is missing (e.g. index 3 of a three-element array) or blank
        /// after trimming, so empty columns between tabs count as absent.
        /// </summary>
        internal static string GetRulePart(string[] arr, int index)
        {
            if (arr.Length <= index)
            {
                return null;
            }

            var str = arr[ index ]?.Trim();
            if (str is not null && !string.IsNullOrEmpty(str))
            {
                return str;
            }

            return null;
        }
    }
}
