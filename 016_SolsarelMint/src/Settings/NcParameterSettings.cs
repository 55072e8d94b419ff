/*
 * Holds the per-user list of NC parameters for the machine category, stored to file. The
 * Parameters setter moves its collection-changed handler from the old list to the new one. Any
 * add, remove, move or reset in the current list is therefore re-raised as a change of Parameters.
 */
using DynamicData;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Interp;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Holds down parameters
    /// </summary>
    public class NcParameterSettings : SettingsObject
    {
        /// <summary>
        /// Known NC parameters
        /// </summary>
        private ObservableCollection<NcParameter> parameters_;
        public ObservableCollection<NcParameter> Parameters
        {
            get => parameters_;
            set
            {
                // Captured before the swap, because RaiseAndSetIfChanged overwrites the field.
                var oldObservableCollection = parameters_;
                this.RaiseAndSetIfChanged(ref parameters_, value, nameof(Parameters));

                if (oldObservableCollection is not null)
                {
                    oldObservableCollection.CollectionChanged -= Parameters_CollectionChanged;
                }

                if (parameters_ is not null)
                {
                    parameters_.CollectionChanged += Parameters_CollectionChanged;
                }
            }
        }

        /// <summary>
        /// Edits made inside an NcParameter do not pass through here; only list structure changes
        /// do.
        /// </summary>
        private void Parameters_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RaisePropertyChanged(nameof(Parameters));
        }

        public NcParameterSettings()
        {
            Version = 2; // v2 added reactive properties
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Category = "machine";
            Name = "parameters";

            // Set through the property so the empty list is already hooked.
            Parameters = new ObservableCollection<NcParameter>();
        }

    }
}
