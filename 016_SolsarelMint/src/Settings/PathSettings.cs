/*
 * Keeps the per-user list of machine configuration paths, stored to file. Each structural change
 * of the current list is re-raised as a change of MachineConfigPaths. The setter moves that
 * handler from the old list to the new one.
 */
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Store paths settings
    /// </summary>
    public class PathSettings : SettingsObject
    {
        /// <summary>
        /// Known paths
        /// </summary>
        private ObservableCollection<string> machineConfigPaths_;
        public ObservableCollection<string> MachineConfigPaths
        {
            get => machineConfigPaths_;
            set
            {
                // If the same instance is assigned again, it is unhooked and then re-hooked, so
                // one handler remains.
                var oldObservableCollection = machineConfigPaths_;
                this.RaiseAndSetIfChanged(ref machineConfigPaths_, value, nameof(MachineConfigPaths));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= MachineConfigPaths_CollectionChanged;
                }

                if (machineConfigPaths_ is not null)
                {
                    machineConfigPaths_.CollectionChanged += MachineConfigPaths_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Every add is forwarded as it comes, including a path already in the list.
        /// </summary>
        private void MachineConfigPaths_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(MachineConfigPaths));
        }

        public PathSettings()
        {
            Version = 2; // v2 added reactive properties
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Name = "paths";

            // Assigning through the property wires the handler on the initial empty list.
            MachineConfigPaths = new ObservableCollection<string>();
        }
    }
}
