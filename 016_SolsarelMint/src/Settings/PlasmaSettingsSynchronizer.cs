/*
 * Keeps PlasmaSettings.RegisteredPlasmaPaths in step with the documents in a plasma tech
 * workspace. Each list change set is replayed onto a cleaned working copy of the stored paths. The
 * copy has blank entries dropped, each path passed through NormalizeFileSlashes, and duplicates
 * removed. The result is then written back as a new ObservableCollection. Paths already in
 * settings stay until a matching Remove or a Clear arrives. CleanupList runs the same cleaning on
 * demand.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;
using DynamicData;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Core;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Reactive;
using Solsarel.Tech.Plasma;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class PlasmaSettingsSynchronizer : ReactiveObject, IDisposable
    {
        bool disposed_;

        IDisposable cleanup_;
        ISchedulerProvider schedulerProvider_;
        MultiDocumentWorkspace<PlasmaTechRepository> workspace_;
        PlasmaSettings settings_;

        public PlasmaSettingsSynchronizer(ISchedulerProvider schedulerProvider,
            MultiDocumentWorkspace<PlasmaTechRepository> workspace,
            PlasmaSettings settings)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
            settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            cleanup_ = workspace_.Documents.Connect()
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe((changes) => { ApplyDocumentChanges(changes); });
        }

        public void CleanupList()
        {
            // Builds a new collection even when nothing changes, so the property is reassigned on
            // every call.
            settings_.RegisteredPlasmaPaths = new ObservableCollection<string>(NormalizePaths(settings_.RegisteredPlasmaPaths));
        }

        private void ApplyDocumentChanges(IChangeSet<PlasmaTechRepository> changes)
        {
            // A null or empty change set leaves the stored list, and its instance, untouched.
            if (changes == null || changes.Count == 0)
                return;

            // Matching is always done against normalized, unique entries, and the settings
            // collection is replaced only once, after the whole set has been applied.
            var paths = NormalizePaths(settings_.RegisteredPlasmaPaths);

            foreach (var change in changes)
            {
                // Changes are replayed in order. A Clear empties the working list entirely,
                // including paths that came from settings rather than from workspace documents.
                // Reasons not tested here, such as Moved, change nothing.
                if (change.Reason == ListChangeReason.Clear)
                {
                    paths.Clear();
                }
                else if (change.Reason == ListChangeReason.Add || change.Reason == ListChangeReason.Refresh)
                {
                    AddPath(paths, change.Item.Current.Path);
                }
                else if (change.Reason == ListChangeReason.Replace)
                {
                    // Removes the previous document's path and appends the current one. If there
                    // is no previous path, RemovePath ignores the blank value and this acts as a
                    // plain add.
                    ReplacePath(paths, change.Item.Current.Path, change.Item.Previous.Value?.Path);
                }
                else if (change.Reason == ListChangeReason.Remove)
                {
                    RemovePath(paths, change.Item.Current.Path);
                }
                else if (change.Reason == ListChangeReason.AddRange)
                {
                    foreach (var repository in change.Range)
                    {
                        AddPath(paths, repository.Path);
                    }
                }
                else if (change.Reason == ListChangeReason.RemoveRange)
                {
                    foreach (var repository in change.Range)
                    {
                        RemovePath(paths, repository.Path);
                    }
                }
            }

            settings_.RegisteredPlasmaPaths = new ObservableCollection<string>(paths);
        }

        /// <summary>
        /// Returns a fresh list in first-seen order. For example, with A and B already normalized,
        /// [A, blank, A, B] gives [A, B]. Null input gives an empty list.
        /// </summary>
        private static List<string> NormalizePaths(IEnumerable<string> paths)
        {
            var normalizedPaths = new List<string>();

            if (paths == null)
                return normalizedPaths;

            foreach (var path in paths)
            {
                if (string.IsNullOrWhiteSpace(path))
                    continue;

                var normalized = path.NormalizeFileSlashes();
                if (!normalizedPaths.Contains(normalized))
                    normalizedPaths.Add(normalized);
            }

            return normalizedPaths;
        }

        private static void ReplacePath(ICollection<string> paths, string current, string previous)
        {
            RemovePath(paths, previous);
            AddPath(paths, current);
        }

        /// <summary>
        /// Appends only when the normalized path is absent, so the working list stays free of
        /// duplicates.
        /// </summary>
        private static void AddPath(ICollection<string> paths, string current)
        {
            if (string.IsNullOrWhiteSpace(current))
                return;

            var normalized = current.NormalizeFileSlashes();
            if (!paths.Contains(normalized))
                paths.Add(normalized);
        }

        /// <summary>
        /// Normalizes before removing so it matches the stored entries. Blank input and paths that
        /// are not present are ignored.
        /// </summary>
        private static void RemovePath(ICollection<string> paths, string current)
        {
            if (string.IsNullOrWhiteSpace(current))
                return;

            paths.Remove(current.NormalizeFileSlashes());
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
