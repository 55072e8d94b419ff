/*
 * Stores connection preferences: a subnet string with a declared default, and an observable list
 * of known host strings. Add, remove and reset events on that list are re-raised as a change of
 * KnownHosts. The constructor sets the file-backed, per-user storage metadata and seeds the list
 * with one host.
 */
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Settings for connection
    /// </summary>
    public class ConnectionSettings : SettingsObject
    {
        /// <summary>
        /// Subnet
        /// </summary>
        private const string DEFAULT_SUBNET = "172.29.215.0";
        private string subnet_ = DEFAULT_SUBNET;
        [DefaultValue(DEFAULT_SUBNET)]
        public string Subnet
        {
            get => subnet_;
            set => this.RaiseAndSetIfChanged(ref subnet_, value, nameof(Subnet));
        }

        /// <summary>
        /// Known hosts
        /// </summary>
        private ObservableCollection<string> knownHosts_;
        public ObservableCollection<string> KnownHosts
        {
            get => knownHosts_;
            set
            {
                // The previous list is unhooked after the swap, so its later edits no longer raise
                // KnownHosts. Assigning null leaves no list hooked.
                var oldObservableCollection = knownHosts_;
                this.RaiseAndSetIfChanged(ref knownHosts_, value, nameof(KnownHosts));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= KnownHosts_CollectionChanged;
                }

                if (knownHosts_ is not null)
                {
                    knownHosts_.CollectionChanged += KnownHosts_CollectionChanged;
                }
            }
        }

        private void KnownHosts_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(KnownHosts));
        }

        public ConnectionSettings()
        {
            Version = 2;
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Name = "connection-info";

            // Going through the setter attaches the change handler. The seeded host is the only
            // entry a fresh object has.
            KnownHosts = new ObservableCollection<string>() { "172.29.215.3" };
        }
    }
}
