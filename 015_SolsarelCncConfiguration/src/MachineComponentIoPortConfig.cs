/*
 * Holds one GPIO pin's settings (pin number, direction and output inversion) and turns them into
 * HAL text. Every HAL method builds its pin name through GetGpioPrefix, which gives
 * "instance.gpio.NNN" and lets the caller substitute a different pin number. OverlayOnBase merges
 * this config over a base config, property by property. The paired JsonConverter reads and writes
 * the same three property names, so a written object reads back with equal values.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineComponentIoPortConfigJsonConverter))]
    public class MachineComponentIoPortConfig : IOverlayableConfig
    {
        public MachineComponentIoPortConfig(int gpio, bool isOutput, bool invertOutput)
        {
            GpioNum = new TitledProperty<int>("Gpio Number", gpio);
            IsOutput = new TitledProperty<bool>("Is Output", isOutput);
            InvertOutput = new TitledProperty<bool>("Invert Output", invertOutput);
        }

        public TitledProperty<int> GpioNum
        {
            get;
        }

        public TitledProperty<bool> IsOutput
        {
            get;
        }

        public TitledProperty<bool> InvertOutput
        {
            get;
        }

        public void AppendHalConfig(StringBuilder sb, string instance, int numoverride = -1)
        {
            // No setp lines are emitted when the prefix contains "lcec" in any letter case. For
            // example, instance "lcec.0.Slave1" gives prefix "lcec.0.Slave1.gpio.003", so nothing
            // is appended, while instance "x.0" gives "x.0.gpio.003" and is processed.
            bool skipProcessing = this.GetGpioPrefix(instance, numoverride).ToLowerInvariant().Contains("lcec".ToLowerInvariant());

            if (!skipProcessing)
            {
                sb.AppendUnixLine($"setp {this.GetGpioPrefix(instance, numoverride)}.is_output {this.IsOutput.Value.ToString().ToLowerInvariant()}");

                // invert_output is written only for output pins, and only after is_output. An
                // input pin gets just the single is_output line, with its value lowercased to
                // "false".
                if (this.IsOutput.Value)
                    sb.AppendUnixLine($"setp {this.GetGpioPrefix(instance, numoverride)}.invert_output {this.InvertOutput.Value.ToString().ToLowerInvariant()}");
            }
        }

        /// <summary>
        /// Unlike AppendHalConfig, this always uses the stored pin number, never writes is_output
        /// and has no "lcec" check.
        /// </summary>
        public void AppendStepgenHalConfig(StringBuilder sb, string instance)
        {
            if (this.IsOutput.Value)
                sb.AppendUnixLine($"setp {this.GetGpioPrefix(instance)}.invert_output {this.InvertOutput.Value.ToString().ToLowerInvariant()}");
        }

        /// <summary>
        /// The pin direction picks the suffix. For example, instance "inst" with GpioNum 5 and
        /// IsOutput true gives "inst.gpio.005.out", and numoverride 12 on the same pin gives
        /// "inst.gpio.012.out".
        /// </summary>
        public string GetHalGpioTag(string instance, int numoverride = -1)
        {
            var outputString = this.IsOutput.Value ? "out" : "in";
            return FormattableString.Invariant($"{this.GetGpioPrefix(instance, numoverride)}.{outputString}");
        }

        string GetGpioPrefix(string instance, int numoverride = -1)
        {
            // A numoverride of zero or more replaces the stored number. The default of -1, or any
            // other negative value, keeps GpioNum.
            int gpioNum = this.GpioNum.Value;
            if (numoverride >= 0)
                gpioNum = numoverride;

            // "D3" pads to at least three digits, so 5 becomes "005" and 1234 stays "1234".
            // Invariant formatting keeps the culture from changing the output.
            return FormattableString.Invariant($"{instance}.gpio.{gpioNum.ToString("D3")}");
        }

        public static MachineComponentIoPortConfig GetDefaultConfig()
        {
            return new MachineComponentIoPortConfig(0, false, false);
        }

        /// <summary>
        /// A null base returns this same instance unchanged. Otherwise a new config is built, and
        /// each property is resolved by OverlayHelpers from this value, the base value and the
        /// default (0, false, false). A base of another type makes the cast throw
        /// InvalidCastException.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            MachineComponentIoPortConfig defaults = MachineComponentIoPortConfig.GetDefaultConfig();
            if (baseConfig == null)
                return this;
            MachineComponentIoPortConfig baseActual = (MachineComponentIoPortConfig)baseConfig;
            return new MachineComponentIoPortConfig(
                OverlayHelpers.OverlayOnBase(this.GpioNum, baseActual.GpioNum, defaults.GpioNum),
                OverlayHelpers.OverlayOnBase(this.IsOutput, baseActual.IsOutput, defaults.IsOutput),
                OverlayHelpers.OverlayOnBase(this.InvertOutput, baseActual.InvertOutput, defaults.InvertOutput));
        }
    }

    public class MachineComponentIoPortConfigJsonConverter : JsonConverter
    {
        #region JsonConverter Overrides
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineComponentIoPortConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Each property is read from the JSON object with a fallback value: 0 for GpioNum and
            // false for both flags. These fallbacks match GetDefaultConfig.
            JObject jo = JObject.Load(reader);
            int gpioNum = JsonHelpers.ReadProperty(jo, "GpioNum", 0);
            bool isOutput = JsonHelpers.ReadProperty(jo, "IsOutput", false);
            bool invertOutput = JsonHelpers.ReadProperty(jo, "InvertOutput", false);

            return new MachineComponentIoPortConfig(gpioNum, isOutput, invertOutput);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value that is not this type produces no output at all, not even an empty object.
            MachineComponentIoPortConfig machineHal = value as MachineComponentIoPortConfig;
            if (machineHal == null)
                return;

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, "GpioNum", machineHal.GpioNum);
            JsonHelpers.WriteProperty(writer, "IsOutput", machineHal.IsOutput);
            JsonHelpers.WriteProperty(writer, "InvertOutput", machineHal.InvertOutput);
            writer.WriteEndObject();
        }
        #endregion
    }
}
