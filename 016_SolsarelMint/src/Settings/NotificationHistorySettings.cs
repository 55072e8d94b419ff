/*
 * Configures the inherited notification history store with its version, database storage, per-user
 * type, and machine category and name. The list and its forwarding come from the base class.
 */
using Solsarel.Cnc.Core.Settings;
using Solsarel.Cnc.Machine.Notifications;
using ReactiveUI;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Notification history settings
    /// </summary>
    public class NotificationHistorySettings : LoggingHistorySettings<Notification>
    {
        public NotificationHistorySettings()
        {
            Version = 2;
            PersistanceType = SettingPersistanceType.Database;
            Type = SettingsType.LocalUser;
            Category = "machine";
            Name = "notes";
        }
    }
}
