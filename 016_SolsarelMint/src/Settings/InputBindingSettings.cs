/*
 * Stores one per-user key jog configuration under its own name and version, and raises a change
 * notification when Config is replaced.
 */
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Jogging;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// User overrideable input bindings.
    /// </summary>
    public class InputBindingSettings : SettingsObject
    {
        /// <summary>
        /// Starts null, since nothing here creates a configuration.
        /// </summary>
        private KeyJogConfig config_;
        public KeyJogConfig Config
        {
            get => config_;
            set => this.RaiseAndSetIfChanged(ref config_, value, nameof(Config));
        }

        public InputBindingSettings()
        {
            Version = 1;
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Name = "inputbindings";
        }
    }
}
