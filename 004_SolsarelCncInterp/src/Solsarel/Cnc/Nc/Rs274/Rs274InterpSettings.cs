/*
 * Persisted application settings holding the RS274 interpreter's NC directory paths. Changes
 * inside the path collection are forwarded as property changes of NcDirectoryPaths, so observers
 * see additions and removals as well as whole-collection swaps.
 */
namespace Solsarel.Cnc.Nc.Rs274
{
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Linq;
    using Solsarel.Cnc.Core.Settings;
    using Solsarel.Core;
    using ReactiveUI;

    public class Rs274InterpSettings : SettingsObject
    {
        private ObservableCollection<string> ncDirectoryPaths_;
        public ObservableCollection<string> NcDirectoryPaths
        {
            get => ncDirectoryPaths_;
            // Unhooks the old collection before assigning and hooks the new one after, so a
            // replaced collection stops raising notifications here, and a null value leaves
            // nothing hooked.
            set
            {
                if (ncDirectoryPaths_ != null)
                {
                    ncDirectoryPaths_.CollectionChanged -= NcPaths_CollectionChanged;
                }
                this.RaiseAndSetIfChanged(ref ncDirectoryPaths_, value);
                if (ncDirectoryPaths_ != null)
                {
                    ncDirectoryPaths_.CollectionChanged += NcPaths_CollectionChanged;
                }
            }
        }

        public Rs274InterpSettings()
        {
            Version = 2;
            Category = "machine";
            Name = "rs274";
            Type = SettingsType.Application;
            PersistanceType = SettingPersistanceType.Local;
            DisplayName = "NC Interpreter Settings";
            this.NcDirectoryPaths = new ObservableCollection<string>();
        }

        /// <summary>
        /// Normalizes the path first, so the duplicate check compares normalized forms, and a path
        /// already present is skipped. Throws if NcDirectoryPaths has been set to null.
        /// </summary>
        public void AddNcPath(string path)
        {
            path = path.NormalizeDirectory();
            if (!ncDirectoryPaths_.Contains(path))
            {
                ncDirectoryPaths_.Add(path);
            }
        }

        private void NcPaths_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // forward notifications
            this.RaisePropertyChanged(nameof(NcDirectoryPaths));
        }
    }
}
