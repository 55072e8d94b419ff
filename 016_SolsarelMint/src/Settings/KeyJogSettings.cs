/*
 * Holds the per-user key jog configuration, stored to file under its own name. Config raises a
 * notification only when a different object is assigned.
 */
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Jogging;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Key jog configuration.
    /// </summary>
    public class KeyJogSettings : SettingsObject
    {
        /// <summary>
        /// Null until it is assigned.
        /// </summary>
        private KeyJogConfig config_;
        public KeyJogConfig Config
        {
            get => config_;
            set => this.RaiseAndSetIfChanged(ref config_, value, nameof(Config));
        }

        public KeyJogSettings()
        {
            Version = 2; // v2 uses reactive properties
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Name = "keyjog";
        }
    }
}
