namespace Solsarel.Cnc.Core.Settings
{
    using Newtonsoft.Json;
    using ReactiveUI;

    /// <summary>
    /// Base of every persisted settings object. A subclass sets its layout Version, Name (the file
    /// name), optional Category (a sub folder), Type and PersistanceType in its constructor and
    /// raises property changes, which <see cref="SettingsManager"/> answers by saving it. Every
    /// public property is stored (ReactiveObject alone would store only data members).
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public abstract class SettingsObject : ReactiveObject
    {
        /// <summary>
        /// Layout version; written to the file and compared when the file is loaded again.
        /// </summary>
        public int Version { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        [JsonIgnore]
        public string DisplayName { get; set; }

        [JsonIgnore]
        public SettingsType Type { get; set; }

        [JsonIgnore]
        public SettingPersistanceType PersistanceType { get; set; }
    }
}
