/*
 * Derives a document name and description for a window by matching its title against tab-separated
 * rules read from a common and a local rules file. Rules load lazily on the first GetDocument
 * call, common file first and then local, and stay cached until a file watcher change event clears
 * the cache, so the next call rereads both files. Every read and every reset of the cache happens
 * under one lock, so a reload cannot race with a lookup. The first rule for the process whose
 * pattern yields a non-empty name wins; if none does, null is returned.
 */
using Oblatix.CyveTor.Shared.Logging;
using CyveTor.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using CyveTor.Client.Tracker.Win.EventTracking.Publishers.ApplicationTracking.Handlers.DocumentTracking;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Plugins.CustomTitle
{
    [DocumentRetreiver(DocumentCacheOption = DocumentCacheOption.ApplicationName, CallOrder = 11)]
    public class CustomTitleRetreiver : IDocumentRetreiver, IDisposable
    {
        private readonly string commonRulesDir;
        private readonly string localRulesDir;
        private CustomTitleFileWatcher commonRulesFileWatcher;
        private CustomTitleFileWatcher localRulesFileWatcher;
        private string _commonRulesFilePath;
        private string _localRulesFilePath;
        /// <summary>
        /// Null means the rules are not yet loaded or a watcher event has cleared them; the
        /// customRules getter refills it.
        /// </summary>
        private CustomTitleRule[] _customRules;

        /// <summary>
        /// First access also starts the file watchers, so reloading only begins once rules are first
        /// read.
        /// </summary>
        private string commonRulesFilePath
        {
            get
            {
                if (_commonRulesFilePath == null)
                {
                    // The path is stored before the watchers start, because
                    // StartCustomRulesWatcher reads this property again and would otherwise
                    // re-enter this branch without end.
                    _commonRulesFilePath = GetCommonRulesFilePath();
                    StartCustomRulesWatcher();
                }
                return _commonRulesFilePath;
            }
        }

        private string localRulesFilePath
        {
            get
            {
                if (_localRulesFilePath == null)
                    _localRulesFilePath = GetLocalRulesFilePath();
                return _localRulesFilePath;
            }
        }

        private CustomTitleRule[] customRules
        {
            get
            {
                // Common rules come first in the combined array, so for the same process they are
                // tried before local ones in GetDocument.
                if (_customRules == null)
                    _customRules = GetRulesFromPath(commonRulesFilePath)
                        .Union(GetRulesFromPath(localRulesFilePath)).ToArray();
                return _customRules;
            }
        }

        public string GetCommonRulesFilePath()
        {
            return Path.Combine(commonRulesDir, "CustomTitleRules.txt");
        }

        public string GetLocalRulesFilePath()
        {
            return Path.Combine(localRulesDir, "CustomTitleRules.txt");
        }

        private readonly object customRulesLock = new object();
        public CustomTitleRetreiver(string commonRulesDir, string localRulesDir)
        {
            this.commonRulesDir = commonRulesDir;
            this.localRulesDir = localRulesDir;
        }

        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            // The lock is held for the whole lookup so a watcher event cannot null the cache
            // between the check and the enumeration; the getter may reload both files while the
            // lock is held.
            lock (customRulesLock)
            {
                if (customRules != null)
                {
                    // Only rules whose first column equals the process name, ignoring case, apply,
                    // and they keep file order.
                    var rules = customRules.Where(t =>
                        string.Equals(application.ProcessName, t.ApplicationPart, StringComparison.OrdinalIgnoreCase));
                    foreach (var rule in rules)
                    {
                        var documentName = "";
                        var description = "";

                        // With a replacement the whole title goes through Regex.Replace, so text
                        // outside the match survives: title "a.txt - Pad", pattern "(.*) - Pad"
                        // and replacement "$1" give "a.txt". If nothing matches, the rule is
                        // skipped.
                        if (rule.IdentifierReplacement != null)
                        {
                            if (!TryGetDocumentName(application.WindowTitle, rule.IdentifierPattern,
                                rule.IdentifierReplacement, out documentName))
                                continue;
                        }
                        else
                        {
                            // Without a replacement the name is the first non-empty trimmed
                            // capture group of the first match, and group 0 is ignored. A pattern
                            // with no group, or no match, leaves the name empty, so the rule is
                            // passed over at the end.
                            var m = Regex.Match(application.WindowTitle, rule.IdentifierPattern);
                            if (m.Success && m.Groups.Count >= 2)
                            {
                                for (var i = 1; i < m.Groups.Count; i++)
                                {
                                    documentName = m.Groups[i].Value.Trim();
                                    if (!string.IsNullOrEmpty(documentName))
                                        break;
                                }
                            }
                        }

                        // A description replacement that fails to match skips the rule even if a
                        // name was found, while an unmatched pattern with no replacement only
                        // leaves the description empty. With no description pattern, the name is
                        // also used as the description.
                        if (rule.DescriptionPattern != null)
                        {
                            if (rule.DescriptionReplacement != null)
                            {
                                if (!TryGetDocumentName(application.WindowTitle, rule.DescriptionPattern,
                                    rule.DescriptionReplacement, out description))
                                    continue;
                            }
                            else
                            {
                                var m = Regex.Match(application.WindowTitle, rule.DescriptionPattern);
                                if (m.Success && m.Groups.Count >= 2)
                                {
                                    for (var i = 1; i < m.Groups.Count; i++)
                                    {
                                        description = m.Groups[i].Value.Trim();
                                        if (!string.IsNullOrEmpty(description))
                                            break;
                                    }
                                }
                            }
                        }
                        else
                            description = documentName;

                        // Returning inside the loop makes the first rule that produces a non-empty
                        // name the result.
                        if (!string.IsNullOrEmpty(documentName))
                            return new DocumentInfo
                            {
                                DocumentIdentifier = documentName,
                                Description = description,
                                DocumentType =
                                    Oblatix.CyveTor.Shared.DocumentTracking.DocumentTypes.File
                            };
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// Counts evaluator calls to tell a real match from an unchanged title, since Replace
        /// returns the input as it is when nothing matches; Result expands references such as $1
        /// for each match.
        /// </summary>
        private bool TryGetDocumentName(string title, string regex, string replacement,
            out string documentName)
        {
            var matchCount = 0;
            documentName = Regex.Replace(title, regex, me =>
            {
                matchCount++;
                return me.Result(replacement);
            });
            return matchCount > 0;
        }

        /// <summary>
        /// Holds one parsed line: the process name, the identifier pattern, then an optional
        /// identifier replacement, description pattern and description replacement, each null when
        /// absent or blank.
        /// </summary>
        internal class CustomTitleRule
        {
            public string ApplicationPart { get; set; }
            public string IdentifierPattern { get; set; }
            public string IdentifierReplacement { get; set; }
            public string DescriptionPattern { get; set; }
            public string DescriptionReplacement { get; set; }
        }

        private void StartCustomRulesWatcher()
        {
            try
            {
                // Any earlier pair of watchers is dropped first, so a repeated start leaves no old
                // watcher subscribed.
                DisposeCustomRulesWatcher();
                // One watcher for the common file and one for the local file; a change to either
                // clears the cache.
                commonRulesFileWatcher = new CustomTitleFileWatcher(commonRulesFilePath);
                commonRulesFileWatcher.Changed += OnRulesWatcherUpdate;
                commonRulesFileWatcher.Start();
                localRulesFileWatcher = new CustomTitleFileWatcher(localRulesFilePath);
                localRulesFileWatcher.Changed += OnRulesWatcherUpdate;
                localRulesFileWatcher.Start();
            }
            catch (Exception e)
            {
                // A failure is only logged; rules still load but may not reload after the files
                // are edited.
                Logger.Log(e);
            }
        }

        private void DisposeCustomRulesWatcher()
        {
            // Each watcher is unsubscribed before disposal and its field is nulled, so a second
            // call finds nothing to do.
            var fw = commonRulesFileWatcher;
            if (fw != null)
            {
                fw.Changed -= OnRulesWatcherUpdate;
                fw.Dispose();
                commonRulesFileWatcher = null;
            }
            var lfw = localRulesFileWatcher;
            if (lfw != null)
            {
                lfw.Changed -= OnRulesWatcherUpdate;
                lfw.Dispose();
                localRulesFileWatcher = null;
            }
        }

        public void Dispose()
        {
            lock (customRulesLock)
                DisposeCustomRulesWatcher();
        }

        private void OnRulesWatcherUpdate(object sender, EventArgs e)
        {
            // This only clears the cache; both files are reread together on the next GetDocument.
            lock (customRulesLock)
                _customRules = null;
        }

        private static CustomTitleRule[] GetRulesFromPath(string filePath)
        {
            try
            {
                var content = "";
                if (File.Exists(filePath))
                    content = File.ReadAllText(filePath, Encoding.UTF8);
                // CRLF and LF both split lines; blank lines vanish, and a file missing or
                // unreadable yields no rules rather than an error.
                var lines = content.Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);

                // A line counts as a rule only if it does not start with '#' and has a tab after
                // its first character, so a line opening with a tab (an empty process name) is
                // dropped. For example, "notepad", a tab, then "(.*) - Notepad" gives process
                // "notepad" and that pattern, with the rest null.
                return lines.Where(
                        t =>
                            !t.StartsWith("#") &&
                            t.IndexOfAny(new[] {'\t'}) > 0)
                    .Select(t =>
                    {
                        var parts = t.Split(new[] {'\t'});
                        return new CustomTitleRule
                        {
                            ApplicationPart = parts[0].Trim(),
                            IdentifierPattern = parts[1].Trim(),
                            IdentifierReplacement = GetArgument(parts, 2),
                            DescriptionPattern = GetArgument(parts, 3),
                            DescriptionReplacement = GetArgument(parts, 4)
                        };
                    }).ToArray();
            }
            catch (Exception e)
            {
                // Each path is read by a separate call, so a failure here empties only this file's
                // share of the rules.
                Logger.Log(e);
                return new CustomTitleRule[0];
            }
        }

        /// <summary>
        /// Returns null for a column beyond the end of the line or one that is blank after
        /// trimming, so an empty column between tabs counts as unset while a later column can still
        /// be given.
        /// </summary>
        internal static string GetArgument(string[] parts, int i)
        {
            if (i >= parts.Length)
                return null;
            var part = parts[i]?.Trim();
            if (part == null)
                return null;
            return string.IsNullOrWhiteSpace(part) ? null : part;
        }
    }
}
