/*
 * Keeps per-user localization preferences as three strings: a culture key, a length unit and a
 * default workspace type. Each starts at a constant that its DefaultValue attribute repeats. Every
 * setter goes through RaiseAndSetIfChanged, so a notification is raised only when the new string
 * differs from the stored one. The constructor sets the version and the file-backed, per-user
 * storage metadata.
 */
using Solsarel.Cnc.Core.Settings;
using ReactiveUI;
using System.ComponentModel;

namespace Solsarel.Mint.Settings
{
    /// <summary>
    /// Settings for localization
    /// </summary>
    public class CultureSettings : SettingsObject
    {
        /// <summary>
        /// Default culture
        /// </summary>
        private const string DEFAULT_CULTURE_KEY = "en-us";
        private string cultureKey_ = DEFAULT_CULTURE_KEY;
        [DefaultValue(DEFAULT_CULTURE_KEY)]
        public string CultureKey
        {
            get => cultureKey_;
            // Assigning the same culture key again raises no notification.
            set => this.RaiseAndSetIfChanged(ref cultureKey_, value, nameof(CultureKey));
        }

        /// <summary>
        /// Default units
        /// </summary>
        private const string DEFAULT_USER_LENGTH_UNIT = "in";
        private string userLengthUnit_ = DEFAULT_USER_LENGTH_UNIT;
        [DefaultValue(DEFAULT_USER_LENGTH_UNIT)]
        public string UserLengthUnit
        {
            get => userLengthUnit_;
            set => this.RaiseAndSetIfChanged(ref userLengthUnit_, value, nameof(UserLengthUnit));
        }

        /// <summary>
        /// Workspace type
        /// </summary>
        private const string DEFAULT_WORKSPACE_TYPE = "";
        private string defaultWorkspaceType_ = DEFAULT_WORKSPACE_TYPE;
        [DefaultValue(DEFAULT_WORKSPACE_TYPE)]
        public string DefaultWorkspaceType
        {
            get => defaultWorkspaceType_;
            set => this.RaiseAndSetIfChanged(ref defaultWorkspaceType_, value, nameof(DefaultWorkspaceType));
        }

        public CultureSettings()
        {
            // No Category is set here, unlike the machine-related settings classes in this folder.
            Version = 2; // v2 uses reactive properties
            PersistanceType = SettingPersistanceType.File;
            Type = SettingsType.LocalUser;
            Name = "culture-info";
        }
    }
}
