/*
 * Configures the global emergency stop. It loads the estop_latch and remote_watchdogv2 HAL
 * components and schedules both in the servo thread. It also writes the nets that tie iocontrol's
 * enable chain, halui abort, the remote watchdog and the optional remote and redundant estop GPIO
 * inputs into the latch. The loadrt lines from AppendHalModuleInstantiate are what make the pins
 * named in AppendHalEntry exist. A companion converter stores the timeout and the two GPIO
 * settings as JSON.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineHalEstopConfigJsonConverter))]
    public class MachineHalEstopConfig : IHalModule, IHalEntry, IMachineComponentConfig
    {
        public string ComponentConfigTitle { get { return "Emergency Stop"; } }
        public int ComponentOutputPriority { get { return 500; } }

        /// <summary>
        /// Used for every watchdog pin and for the second function's instance name
        /// "remote_watchdogv2.0". The loadrt line and the has-red-remote-estop-in pin spell the
        /// name out literally, so a rename must change those too.
        /// </summary>
        private const string WatchdogCompName = "remote_watchdogv2";
        public TitledProperty<double> RemoteTimeout { get; }
        public MachineGpioConfig RemoteEstop { get; }
        public MachineGpioConfig RedundantEstop { get; }

        private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();
        private readonly List<System.Type> depends_ = new List<System.Type>();


        public string ModuleName { get { return "estop_latch"; } }
        public string InstancePrefix { get { return "estop_latch.INST"; } }
        public IEnumerable<MachineHalFunctConfig> Functions { get { return funcs_; } }
        public IEnumerable<Type> Depends { get { return depends_; } }

        /// <summary>
        /// Each instance builds its own function and dependency lists. Both functions run in
        /// servo-thread: the latch with no instance name, and the watchdog as instance 0.
        /// </summary>
        public MachineHalEstopConfig(double remoteTimeout, MachineGpioConfig remoteEstop, MachineGpioConfig redundantEstop)
        {
            RemoteTimeout = new TitledProperty<double>("Remote Timeout", remoteTimeout);
            RemoteEstop = remoteEstop;
            RedundantEstop = redundantEstop;
            depends_.Add(typeof(MachineMotionConfig));

            funcs_.Add(new MachineHalFunctConfig("funct", "servo-thread", 900, null));

            // Run the remote watchdog in servo-thread alongside the estop latch.
            funcs_.Add(new MachineHalFunctConfig("process", "servo-thread", 900, FormattableString.Invariant($"{WatchdogCompName}.0")));
        }


        /// <summary>
        /// Both components are loaded unconditionally, even when no remote estop GPIO is
        /// configured.
        /// </summary>
        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine("loadrt " + ModuleName);
            sb.AppendUnixLine("loadrt remote_watchdogv2");
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendIniComment("Global E-Stop Configuration");

            HalHelpers.AppendHalNetConnection(sb, "ui-abort", "halui.abort");
            // The three iocontrol nets form the enable loop: the latch's ok-out drives
            // emc-enable-in, the user enable output feeds ok-in, and the user enable request feeds
            // reset.
            HalHelpers.AppendHalNewNetConnection(sb, "estop-lo", "iocontrol.0.emc-enable-in", FormattableString.Invariant($"{ModuleName}.0.ok-out"));
            HalHelpers.AppendHalNewNetConnection(sb, "estop-li", "iocontrol.0.user-enable-out", FormattableString.Invariant($"{ModuleName}.0.ok-in"));
            HalHelpers.AppendHalNewNetConnection(sb, "estop-rst", "iocontrol.0.user-request-enable", FormattableString.Invariant($"{ModuleName}.0.reset"));

            // The watchdog's remote-estop-out feeds the latch's fault-in, so the latch sees it as
            // a fault.
            HalHelpers.AppendHalNewNetConnection(sb, "restop", FormattableString.Invariant($"{WatchdogCompName}.0.remote-estop-out"), FormattableString.Invariant($"{ModuleName}.0.fault-in"));
            // The timeout is formatted with the invariant culture, so 5 becomes "5" and 2.5
            // becomes "2.5" regardless of locale.
            HalHelpers.AppendStaticHalPinSetting(sb, FormattableString.Invariant($"{WatchdogCompName}.0.timeout"), FormattableString.Invariant($"{RemoteTimeout.Value}"));
            HalHelpers.AppendHalNetConnection(sb, "watchdog", FormattableString.Invariant($"{WatchdogCompName}.0.watch-input"));

            // Any non-null RemoteEstop is wired, including the default one with GPIO number 0; the
            // net itself is made only when GetGpioInstance finds an instance.
            if (RemoteEstop != null)
            {
                var instanceName = commonComponents.GetGpioInstance(RemoteEstop);
                RemoteEstop.AppendHalConfig(sb, instanceName);

                if (instanceName != null)
                {
                    HalHelpers.AppendHalNewNetConnection(sb, "restop-in", RemoteEstop.GetHalGpioTag(instanceName), FormattableString.Invariant($"{WatchdogCompName}.0.remote-estop-in"));
                }
            }

            if (RedundantEstop != null)
            {
                var instanceName = commonComponents.GetGpioInstance(RedundantEstop);
                RedundantEstop.AppendHalConfig(sb, instanceName);

                if (instanceName != null)
                {
                    HalHelpers.AppendHalNewNetConnection(sb, "red-restop-in", RedundantEstop.GetHalGpioTag(instanceName), FormattableString.Invariant($"{WatchdogCompName}.0.red-remote-estop-in"));
                }
                // Set whenever RedundantEstop is non-null, even if no GPIO instance was found and
                // the red-restop-in net was not made.
                HalHelpers.AppendStaticHalPinSetting(sb, "remote_watchdogv2.0.has-red-remote-estop-in", "1");
            }
        }

        public static MachineHalEstopConfig GetDefaultConfig()
        {
            // The default timeout of 5 matches the fallback ReadJson uses when RemoteTimeout is
            // missing; there is no redundant input by default.
            return new MachineHalEstopConfig(5, new MachineGpioConfig(0, false, false, string.Empty), null);
        }
    }

    public class MachineHalEstopConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHalEstopConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            var remoteTimeout = jsonObject.ReadProperty<double>(nameof(MachineHalEstopConfig.RemoteTimeout), 5);
            var remoteEstop = jsonObject.ReadProperty<MachineGpioConfig>(nameof(MachineHalEstopConfig.RemoteEstop), null);
            var redundantEstop = jsonObject.ReadProperty<MachineGpioConfig>(nameof(MachineHalEstopConfig.RedundantEstop), null);

            return new MachineHalEstopConfig(remoteTimeout, remoteEstop, redundantEstop);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var estop = value as MachineHalEstopConfig;

            if (estop == null)
                return;

            writer.WriteStartObject();
            writer.WriteTypeProperty(estop);
            writer.WriteProperty(nameof(estop.RemoteTimeout), estop.RemoteTimeout);
            // RemoteEstop is always written, even when null; RedundantEstop is written only when
            // set, so a missing one reads back as null.
            writer.WriteProperty(nameof(estop.RemoteEstop), estop.RemoteEstop, serializer);

            if (estop.RedundantEstop != null)
            {
                writer.WriteProperty(nameof(estop.RedundantEstop), estop.RedundantEstop, serializer);
            }

            writer.WriteEndObject();
        }
    }
}
