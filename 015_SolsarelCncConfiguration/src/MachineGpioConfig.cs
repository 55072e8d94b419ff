/*
 * Configures one GPIO pin (its number, direction, output inversion and an instance override
 * string) and turns it into HAL text and pin names. GetGpioPrefix forms "{instance}.gpio.{NNN}",
 * with the number zero-padded to three digits and optionally replaced. AppendHalConfig,
 * AppendStepgenHalConfig and GetHalGpioTag all build on that prefix. Overlaying and JSON
 * conversion follow the same pattern as the other configurations, with read fallbacks equal to
 * GetDefaultConfig.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineGpioConfigJsonConverter))]
    public class MachineGpioConfig : IOverlayableConfig
    {
        public TitledProperty<int> GpioNum { get; }
        public TitledProperty<bool> IsOutput { get; }
        public TitledProperty<bool> InvertOutput { get; }
        public TitledProperty<string> GpioInstanceOverride { get; }

        /// <summary>
        /// gpioInstanceOverride is trimmed here, so passing null throws NullReferenceException. The
        /// default value is an empty string.
        /// </summary>
        public MachineGpioConfig(int gpio, bool isOutput, bool invertOutput, string gpioInstanceOverride = "")
        {
            this.GpioNum = new TitledProperty<int>("Gpio Number", gpio);
            this.IsOutput = new TitledProperty<bool>("Is Output", isOutput);
            this.InvertOutput = new TitledProperty<bool>("Invert Output", invertOutput);
            this.GpioInstanceOverride = new TitledProperty<string>("Gpio Instance Override", gpioInstanceOverride.Trim());
        }

        /// <summary>
        /// Writes "setp {prefix}.is_output true|false" and, for outputs only, an invert_output
        /// line. Example: instance "x", GpioNum 7 and numoverride -1 give the prefix "x.gpio.007",
        /// while numoverride 12 gives "x.gpio.012". A null or empty instance writes nothing.
        /// </summary>
        public void AppendHalConfig(StringBuilder sb, string instance, int numoverride = -1)
        {
            if (string.IsNullOrEmpty(instance)) return;
            var prefix = this.GetGpioPrefix(instance, numoverride);
            // Both sides are lowercased, so the match ignores case. The whole prefix is searched,
            // so an instance name containing "lcec" anywhere also skips these lines.
            if (prefix.ToLowerInvariant().Contains("lcec".ToLowerInvariant()))
            {
                // Do nothing, done in the ethercat config
            }
            else
            {
                // bool.ToString gives "True" or "False", so it is lowercased to "true" or "false"
                // for the setp line.
                sb.AppendUnixLine($"setp {prefix}.is_output {this.IsOutput.Value.ToString().ToLowerInvariant()}");
                if (this.IsOutput.Value)
                {
                    sb.AppendUnixLine($"setp {prefix}.invert_output {this.InvertOutput.Value.ToString().ToLowerInvariant()}");
                }
            }
        }

        /// <summary>
        /// Unlike AppendHalConfig, only a null instance is rejected here, and no number override or
        /// "lcec" check applies. Only the invert_output line is written, and only for outputs.
        /// </summary>
        public void AppendStepgenHalConfig(StringBuilder sb, string instance)
        {
            if (instance == null) return;
            var prefix = this.GetGpioPrefix(instance);
            if (this.IsOutput.Value)
            {
                sb.AppendUnixLine($"setp {prefix}.invert_output {this.InvertOutput.Value.ToString().ToLowerInvariant()}");
            }
        }

        /// <summary>
        /// Returns the prefix plus ".out" or ".in" depending on direction, e.g. "x.gpio.007.out".
        /// The instance is not checked, so a null instance yields ".gpio.007.out".
        /// </summary>
        public string GetHalGpioTag(string instance, int numoverride = -1)
        {
            var io = this.IsOutput.Value ? "out" : "in";
            return $"{this.GetGpioPrefix(instance, numoverride)}.{io}";
        }

        /// <summary>
        /// Any numoverride of 0 or more replaces GpioNum, while -1 or below keeps it. D3 pads to at
        /// least three digits, so 1234 stays "1234" and -5 becomes "-005".
        /// </summary>
        private string GetGpioPrefix(string instance, int numoverride = -1)
        {
            var num = this.GpioNum.Value;
            if (numoverride >= 0)
            {
                num = numoverride;
            }
            return $"{instance}.gpio.{num.ToString("D3")}";
        }

        public static MachineGpioConfig GetDefaultConfig()
        {
            return new MachineGpioConfig(
                gpio: 0, isOutput: false, invertOutput: false,
                gpioInstanceOverride: string.Empty);
        }

        public object OverlayOnBase(object baseConfig)
        {
            // The default is built before the null check, but it is used only when a base is
            // given.
            var defaultConfig = MachineGpioConfig.GetDefaultConfig();
            if (baseConfig == null) return this;
            var baseCompConfig = (MachineGpioConfig)baseConfig;
            return new MachineGpioConfig(
                gpio: OverlayHelpers.OverlayOnBase(this.GpioNum, baseCompConfig.GpioNum, defaultConfig.GpioNum),
                isOutput: OverlayHelpers.OverlayOnBase(this.IsOutput, baseCompConfig.IsOutput, defaultConfig.IsOutput),
                invertOutput: OverlayHelpers.OverlayOnBase(this.InvertOutput, baseCompConfig.InvertOutput, defaultConfig.InvertOutput),
                gpioInstanceOverride: OverlayHelpers.OverlayOnBase(this.GpioInstanceOverride, baseCompConfig.GpioInstanceOverride, defaultConfig.GpioInstanceOverride));
        }
    }

    public class MachineGpioConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineGpioConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);
            var gpioNum = JsonHelpers.ReadProperty<int>(jo, "GpioNum", 0);
            var io = JsonHelpers.ReadProperty<bool>(jo, "IsOutput", false);
            var invert = JsonHelpers.ReadProperty<bool>(jo, "InvertOutput", false);
            var inst = JsonHelpers.ReadProperty<string>(jo, "GpioInstanceOverride", string.Empty);
            return new MachineGpioConfig(gpioNum, io, invert, inst);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cast = value as MachineGpioConfig;
            if (cast == null) return;
            writer.WriteStartObject();
            JsonHelpers.WriteProperty<int>(writer, "GpioNum", cast.GpioNum, null);
            JsonHelpers.WriteProperty<bool>(writer, "IsOutput", cast.IsOutput, null);
            JsonHelpers.WriteProperty<bool>(writer, "InvertOutput", cast.InvertOutput, null);
            JsonHelpers.WriteProperty<string>(writer, "GpioInstanceOverride", cast.GpioInstanceOverride, null);
            writer.WriteEndObject();
            return;
        }
    }
}
