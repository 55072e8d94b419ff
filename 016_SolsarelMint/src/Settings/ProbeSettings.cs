/*
 * Holds the machine's probe configurations per user, stored to file in the machine category. The
 * Probes setter moves its collection-changed handler to whichever list is current. Structural
 * edits to that list therefore surface as a change notification of Probes.
 */
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Probing;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Probe settings.
    /// </summary>
    public class ProbeSettings : SettingsObject
    {
        /// <summary>
        /// Machine probes
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<ProbeConfig> probes_;
        public System.Collections.ObjectModel.ObservableCollection<ProbeConfig> Probes
        {
            get => probes_;
            set
            {
                var oldObservableCollection = probes_;
                // Raises a Probes change only when a different instance is assigned.
                this.RaiseAndSetIfChanged(ref probes_, value, nameof(Probes));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= Probes_CollectionChanged;
                }

                if (probes_ is not null)
                {
                    probes_.CollectionChanged += Probes_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// A property change inside a ProbeConfig does not reach this handler.
        /// </summary>
        private void Probes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Probes));
        }

        public ProbeSettings()
        {
            Version = 2; // Version 2 uses reactive properties
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Category = "machine";
            Name = "probes";

            // Set through the property so the empty list is hooked from the start.
            Probes = new System.Collections.ObjectModel.ObservableCollection<ProbeConfig>();
        }
    }
}
