using System;
using System.ComponentModel;

using Solsarel.Cnc.Core.Settings;

using ReactiveUI;

namespace Solsarel.Cnc.Machine.Launching
{
    /// <summary>
    /// A class for altering machine settings that will be exported during the full installation cycle.
    /// </summary>
    [Serializable]
    public class LaunchingSettings : SettingsObject
    {
        private const string DEFAULT_MACHINE_NAME = "";
        private const string DEFAULT_IP = "172.29.215.3";
        private const string DEFAULT_UUID = "";

        private string machineName_ = DEFAULT_MACHINE_NAME;
        private string unicastIpAddress_ = DEFAULT_IP;
        private string machineUuid_ = DEFAULT_UUID;

        /// <summary>
        /// These settings are stored globally under the name "connection-info", version 1.
        /// </summary>
        public LaunchingSettings() : base()
        {
            Version = 1;
            PersistanceType = SettingPersistanceType.Global;
            Type = SettingsType.Local;
            Name = "connection-info";
        }

        /// <summary>
        /// The contact point for the machine manager.
        /// </summary>
        [DefaultValue(DEFAULT_MACHINE_NAME)]
        public string MachineName
        {
            get => machineName_;
            // Raises change notification only when the value actually differs.
            set => this.RaiseAndSetIfChanged(ref machineName_, value);
        }

        /// <summary>
        /// The machine IP is always the primary static machine connection IP.
        /// </summary>
        [DefaultValue(DEFAULT_IP)]
        public string UnicastIpAddress
        {
            get => unicastIpAddress_;
            set => this.RaiseAndSetIfChanged(ref unicastIpAddress_, value);
        }

        /// <summary>
        /// The machine UUID.
        /// </summary>
        [DefaultValue(DEFAULT_UUID)]
        public string MachineUuid
        {
            get => machineUuid_;
            set => this.RaiseAndSetIfChanged(ref machineUuid_, value);
        }
    }
}
