/*
 * Gives the inherited history-and-length store for MDI commands its version, database storage,
 * per-user type, and machine category and name. The list and its forwarding come from the base
 * class.
 */
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Mdi;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Mdi history settings
    /// </summary>
    public class MdiHistorySettings : LoggingHistorySettings<MachineMdiCommand>
    {
        public MdiHistorySettings()
        {
            Version = 2;
            PersistanceType = SettingPersistanceType.Database;
            Type = SettingsType.LocalUser;
            Category = "machine";
            Name = "mdi";
        }
    }
}
