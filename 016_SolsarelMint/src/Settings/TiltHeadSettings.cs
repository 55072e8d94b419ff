/*
 * Holds the tilt-head attachment configuration as a global, machine-level setting under category
 * "machine" and name "tilthead".
 */
using System.ComponentModel;
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Axis;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    public class TiltHeadSettings : SettingsObject
    {
        TiltHeadConfig config_;
        public TiltHeadConfig Config { get => config_; set => this.RaiseAndSetIfChanged(ref config_, value); }

        public TiltHeadSettings()
        {
            Version = 2;

            PersistanceType = SettingPersistanceType.Global;
            Type = SettingsType.Machine;
            Category = "machine";
            Name = "tilthead";
        }
    }
}
