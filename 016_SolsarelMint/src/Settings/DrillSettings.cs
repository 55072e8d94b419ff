/*
 * Holds a global, machine-level setting under the name "drill-att" that says whether the drill
 * attachment is enabled.
 */
using System.ComponentModel;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Axis;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class DrillSettings : SettingsObject
    {
        const bool DEFAULT_ENABLE = false;

        bool enabled_;
        /// <summary>
        /// Off unless saved settings turn it on.
        /// </summary>
        [DefaultValue(DEFAULT_ENABLE)]
        public bool Enabled { get => enabled_; set => this.RaiseAndSetIfChanged(ref enabled_, value); }

        public DrillSettings()
        {
            Version = 2;

            PersistanceType = SettingPersistanceType.Global;
            Type = SettingsType.Machine;
            Name = "drill-att";
        }
    }
}
