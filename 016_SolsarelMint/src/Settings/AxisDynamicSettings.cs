/*
 * Stores the machine's dynamic axis configurations as a global, machine-level settings object
 * under category "machine" and name "dynaxes".
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Axis;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class AxisDynamicSettings : SettingsObject
    {
        private ObservableCollection<AxisDynamicConfig> dynamicAxes_;
        /// <summary>
        /// Moves the CollectionChanged handler from the old collection to the new one, so adding or
        /// removing items raises PropertyChanged for DynamicAxes just as replacing the collection
        /// does.
        /// </summary>
        public ObservableCollection<AxisDynamicConfig> DynamicAxes { get => dynamicAxes_; set { var old = dynamicAxes_; this.RaiseAndSetIfChanged(ref dynamicAxes_, value); if (old != null) { old.CollectionChanged -= DynamicAxes_CollectionChanged; } if (dynamicAxes_ != null) { dynamicAxes_.CollectionChanged += DynamicAxes_CollectionChanged; } } }

        void DynamicAxes_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e) { this.RaisePropertyChanged(nameof(DynamicAxes)); }
        public AxisDynamicSettings()
        {
            Version = 2;

            PersistanceType = SettingPersistanceType.Global;
            Type = SettingsType.Machine;
            Category = "machine";
            Name = "dynaxes";

            DynamicAxes = new ObservableCollection<AxisDynamicConfig>();
        }
    }
}
