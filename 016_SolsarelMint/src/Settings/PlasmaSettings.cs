/*
 * Stores the per-user list of registered plasma paths to file. Adds, removes, moves and resets in
 * the current list are re-raised as a change of RegisteredPlasmaPaths. Replacing the list
 * transfers that handler to the new instance and leaves the old one unwatched.
 */
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;
using System.Collections.ObjectModel;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Settings für Plasma
    /// </summary>
    public class PlasmaSettings : SettingsObject
    {
        /// <summary>
        /// Registered Plasma paths
        /// </summary>
        private ObservableCollection<string> registeredPlasmaPaths_;
        public ObservableCollection<string> RegisteredPlasmaPaths
        {
            get => registeredPlasmaPaths_;
            set
            {
                // Held so the handler can be removed from the list being replaced. It is null on
                // the constructor's first assignment.
                var oldObservableCollection = registeredPlasmaPaths_;
                this.RaiseAndSetIfChanged(ref registeredPlasmaPaths_, value, nameof(RegisteredPlasmaPaths));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= RegisteredPlasmaPaths_CollectionChanged;
                }

                if (registeredPlasmaPaths_ is not null)
                {
                    registeredPlasmaPaths_.CollectionChanged += RegisteredPlasmaPaths_CollectionChanged;
                }
            }
        }

        private void RegisteredPlasmaPaths_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(RegisteredPlasmaPaths));
        }

        public PlasmaSettings()
        {
            Version = 2; // v2 added reactive properties
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Name = "plasma";

            // Assigned through the setter, so the starting empty list already forwards its
            // changes.
            RegisteredPlasmaPaths = new ObservableCollection<string>();
        }
    }
}
