/*
 * Describes one device output channel: its channel name, HAL name, display name, emergency policy
 * and manual override flag. A blank or null HAL name or display name falls back to the channel
 * name. The safe-name properties run each name through DeviceOutputHal.GetSafeName.
 */
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;

namespace Solsarel.Cnc.Configuration
{
    public class MachineDeviceOutputChannelDescriptor
    {
        public string ChannelName
        {
            get;
        }

        public string HalName
        {
            get;
        }

        public string DisplayName
        {
            get;
        }

        public MachineDeviceOutputEmergencyPolicy EmergencyPolicy
        {
            get;
        }

        public bool ManualOverrideEnabled
        {
            get;
        }

        /// <summary>
        /// The safe name is recomputed from the stored name on every read.
        /// </summary>
        public string ChannelSafeName => DeviceOutputHal.GetSafeName(this.ChannelName);

        public string HalSafeName => DeviceOutputHal.GetSafeName(this.HalName);

        public MachineDeviceOutputChannelDescriptor(
            string channelName,
            string halName,
            string displayName,
            MachineDeviceOutputEmergencyPolicy emergencyPolicy,
            bool manualOverrideEnabled)
        {
            this.ChannelName = channelName;
            // Whitespace-only input also falls back. For example, channel "pump" with HAL name " "
            // and display "Main Pump" gives HalName "pump" and DisplayName "Main Pump".
            this.HalName = string.IsNullOrWhiteSpace(halName) ? channelName : halName;
            this.DisplayName = string.IsNullOrWhiteSpace(displayName) ? channelName : displayName;
            this.EmergencyPolicy = emergencyPolicy;
            this.ManualOverrideEnabled = manualOverrideEnabled;
        }
    }
}
