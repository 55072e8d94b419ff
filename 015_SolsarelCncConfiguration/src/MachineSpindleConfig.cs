/*
 * Describes how the spindle is driven and writes its HAL wiring. The spindle uses either a serial
 * VFD, which takes over completely, or separate GPIOs for enable and at-speed feedback. When a VFD
 * is present it also publishes the four VFD speed option keys as flash-configurable values, which
 * later reach MachineSerialVfdConfig.AppendHalEntry through the opts list. A JSON converter stores
 * the key and the three optional sub-configurations.
 */
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using static System.FormattableString;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineSpindleConfigJsonConverter))]
    public class MachineSpindleConfig : IHalEntry, IMachineComponentConfig, IKeyedConfig, IFlashConfigurableKeys
    {
        public string ComponentConfigTitle => "Spindle";
        public int ComponentOutputPriority => 1000;

        public TitledProperty<string> Key { get; }
        public MachineGpioConfig SpindleOnGpio { get; }
        public MachineGpioConfig SpindleRunningGpio { get; }
        public MachineSerialVfdConfig SerialVfdConfig { get; }

        public MachineSpindleConfig(
            string key,
            MachineGpioConfig spindleOnGpio,
            MachineGpioConfig spindleRunningGpio,
            MachineSerialVfdConfig machineSerialVfdConfig)
        {
            Key = new TitledProperty<string>("Key", key);
            SpindleOnGpio = spindleOnGpio;
            SpindleRunningGpio = spindleRunningGpio;
            SerialVfdConfig = machineSerialVfdConfig;
        }

        /// <summary>
        /// A null group, together with the empty key list below, means a GPIO-only spindle offers
        /// no flash-configurable settings.
        /// </summary>
        public string FlashConfigGroup => SerialVfdConfig == null ? null : "Spindle";

        /// <summary>
        /// All four keys are typed as doubles with an empty default, so a key the user never sets
        /// is simply absent from the options. A missing VFD_SPINDLE_RPM in turn makes the VFD write
        /// no HAL lines at all.
        /// </summary>
        public IEnumerable<FlashConfigurableKey> GetFlashConfigurableKeys()
        {
            if (SerialVfdConfig == null)
            {
                yield break;
            }

            yield return new FlashConfigurableKey(
                MachineSerialVfdConfig.OPT_KEY_SPINDLE_HZ,
                "Nameplate Frequency (Hz)",
                FlashKeyType.Double,
                string.Empty);
            yield return new FlashConfigurableKey(
                MachineSerialVfdConfig.OPT_KEY_SPINDLE_RPM,
                "Nameplate RPM",
                FlashKeyType.Double,
                string.Empty);
            yield return new FlashConfigurableKey(
                MachineSerialVfdConfig.OPT_KEY_SPINDLE_RPM_LIM,
                "Max RPM",
                FlashKeyType.Double,
                string.Empty);
            yield return new FlashConfigurableKey(
                MachineSerialVfdConfig.OPT_KEY_SPINDLE_RPM_MIN_LIM,
                "Min RPM",
                FlashKeyType.Double,
                string.Empty);
        }

        /// <summary>
        /// The VFD and GPIO paths are exclusive: when SerialVfdConfig is set, SpindleOnGpio and
        /// SpindleRunningGpio are ignored entirely. The GPIO path dereferences commonComponents
        /// without a null check.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendIniComment("Spindle Configuration");
            if (SerialVfdConfig != null)
            {
                SerialVfdConfig.AppendHalEntry(sb, commonComponents, opts);
            }
            else
            {
                // With no spindle-on GPIO there is no spindle-on net at all; the at-speed handling
                // below still runs.
                if (SpindleOnGpio != null)
                {
                    var instance = commonComponents.GetGpioInstance(SpindleOnGpio);
                    SpindleOnGpio.AppendHalConfig(sb, instance);
                    // As in the VFD power GPIO, the GPIO's own HAL config is written regardless,
                    // but the net to motion is only made once an instance has been resolved.
                    if (instance != null)
                    {
                        sb.AppendHalNewNetConnection("spindle-on", SpindleOnGpio.GetHalGpioTag(instance), "motion.spindle-on");
                    }
                }
                if (SpindleRunningGpio != null)
                {
                    var instance = commonComponents.GetGpioInstance(SpindleRunningGpio);
                    SpindleRunningGpio.AppendHalConfig(sb, instance);
                    if (instance != null)
                    {
                        sb.AppendHalNewNetConnection("spindle-at-speed", SpindleRunningGpio.GetHalGpioTag(instance), "motion.spindle-at-speed");
                    }
                }
                else
                {
                    // tie to always in
                    sb.AppendHalNetConnection("spindle-at-speed", "motion.spindle-at-speed");
                }
            }
        }

        /// <summary>
        /// The default has no VFD and no running GPIO, so it takes the GPIO path with a spindle-on
        /// GPIO and the at-speed tie.
        /// </summary>
        public static MachineSpindleConfig GetDefaultConfig()
        {
            return new MachineSpindleConfig(string.Empty, new MachineGpioConfig(0, true, false, string.Empty), null, null);
        }
    }

    public class MachineSpindleConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineSpindleConfig);
        }

        /// <summary>
        /// Any sub-configuration missing from the JSON becomes null, which selects the matching
        /// branch in AppendHalEntry.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);

            var key = jo.ReadProperty("Key", string.Empty);
            var spindleOnGpio = jo.ReadProperty<MachineGpioConfig>("SpindleOnGpio", null);
            var spindleRunningGpio = jo.ReadProperty<MachineGpioConfig>("SpindleRunningGpio", null);
            var serialVfdConfig = jo.ReadProperty<MachineSerialVfdConfig>("SerialVfdConfig", null);
            return new MachineSpindleConfig(key, spindleOnGpio, spindleRunningGpio, serialVfdConfig);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // custom ordering for better user experience while editing file
            if (!(value is MachineSpindleConfig mah))
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteTypeProperty(mah);
            writer.WriteProperty("Key", mah.Key);
            writer.WriteProperty("SpindleOnGpio", mah.SpindleOnGpio, serializer);
            writer.WriteProperty("SpindleRunningGpio", mah.SpindleRunningGpio, serializer);
            writer.WriteProperty("SerialVfdConfig", mah.SerialVfdConfig, serializer);
            writer.WriteEndObject();
        }
    }
}
