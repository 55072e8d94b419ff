/*
 * Provides a simulated GPIO and step-generation backend: it creates one or more HAL components
 * full of bit pins and loops each real axis's position command straight back as feedback. The
 * constructor normalises the GPIO count and instance list so that at least one instance always
 * exists. AppendHalModuleInstantiate must run before any net refers to those pins. GetInstanceName
 * lets each GPIO config pick which instance its pins live on. The JSON converter stores only the
 * count and the instance names.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using static System.FormattableString;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineSimulationIoConfigJsonConverter))]
    public class MachineSimulationIoConfig : IHalInstancedModule, IMachineComponentConfig, IMachineGpioInstanceProvider, IMachineStepgenProvider, IHalEntry
    {
        public const string DefaultInstanceName = "simio";
        /// <summary>
        /// Used both as the constructor default and as the fallback for any count of zero or less.
        /// </summary>
        public const int DefaultGpioCount = 160;

        public string ComponentConfigTitle => "Simulation IO";
        public int ComponentOutputPriority => 90;
        public string ModuleName => "newcomp";
        public string InstancePrefix => DefaultInstanceName;
        public IEnumerable<MachineHalFunctConfig> Functions => null;
        public IEnumerable<Type> Depends => null;
        public bool IsDefaultGpioProvider => true;
        public bool IsOptional => false;

        public TitledProperty<int> GpioCount { get; }

        public IReadOnlyList<string> Instances => instances_.AsReadOnly();
        private readonly List<string> instances_;

        /// <summary>
        /// Instances are trimmed, blanks dropped and duplicates removed case-insensitively, keeping
        /// the first spelling. For example, [" A ", "a", ""] becomes ["A"]. An empty or all-blank
        /// list is replaced by "simio", which GetInstanceName relies on when it indexes element 0.
        /// </summary>
        public MachineSimulationIoConfig(int gpioCount = DefaultGpioCount, IEnumerable<string> instances = null)
        {
            GpioCount = new TitledProperty<int>("GPIO Count", gpioCount <= 0 ? DefaultGpioCount : gpioCount);
            instances_ = (instances ?? new[] { DefaultInstanceName })
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.Trim())
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
            if (instances_.Count == 0)
            {
                instances_.Add(DefaultInstanceName);
            }
        }

        /// <summary>
        /// For each instance this writes newcomp, four bit pins per GPIO and then ready; the ready
        /// line must come after every newpin of that component. Names are zero-padded to three
        /// digits, so 160 GPIOs give simio.gpio.000 to simio.gpio.159 and 640 newpin lines per
        /// instance.
        /// </summary>
        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            foreach (var instance in instances_)
            {
                sb.AppendUnixLine($"newcomp {instance}");
                for (var i = 0; i < GpioCount.Value; i++)
                {
                    var name = Invariant($"{instance}.gpio.{i:D3}");
                    sb.AppendUnixLine($"newpin {instance} {name}.in bit io");
                    sb.AppendUnixLine($"newpin {instance} {name}.out bit in");
                    sb.AppendUnixLine($"newpin {instance} {name}.is_output bit in");
                    sb.AppendUnixLine($"newpin {instance} {name}.invert_output bit in");
                }
                sb.AppendUnixLine($"ready {instance}");
            }
        }

        /// <summary>
        /// Without PID or motor hardware, netting each axis's position command signal to its motor
        /// feedback makes the simulated axis reach every commanded position at once.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendIniComment("Machinekit Simulation IO");

            var axis = commonComponents?.Axes?.Axes;
            foreach (var a in axis ?? Enumerable.Empty<MachineAxisConfig>())
            {
                if (a.AxisIsFaked == false)
                {
                    // calculate next position based on motor position command (with no PID usage)
                    var letter = a.Coordinate.Value.ToLowerInvariant();
                    // The Z axis is skipped only when a torch interface is configured; all other
                    // non-faked axes are always looped back.
                    if (!letter.CompareLowerNoWhitespace("z") || commonComponents.OptionalTorchInterface == null)
                    {
                        sb.AppendHalNetConnection(letter + "-pos-cmd", $"axis.{a.Index.Value}.motor-pos-fb");
                    }
                }
            }
        }

        /// <summary>
        /// An override "x2" is first looked up as "simio-x2", then as "x2". If neither exists,
        /// "simio-x2" is returned anyway even though no such instance was created. Without an
        /// override, "simio" is preferred, else the first configured instance.
        /// </summary>
        public string GetInstanceName(object arg)
        {
            if (arg is MachineGpioConfig gpioConfig &&
                !string.IsNullOrWhiteSpace(gpioConfig.GpioInstanceOverride.Value))
            {
                var requested = gpioConfig.GpioInstanceOverride.Value.Trim();
                var mapped = Invariant($"{DefaultInstanceName}-{requested}");
                return instances_.FirstOrDefault(x => x.CompareLowerNoWhitespace(mapped))
                    ?? instances_.FirstOrDefault(x => x.CompareLowerNoWhitespace(requested))
                    ?? mapped;
            }
            return instances_.FirstOrDefault(x => x.CompareLowerNoWhitespace(DefaultInstanceName))
                ?? instances_[0];
        }

        public static MachineSimulationIoConfig GetDefaultConfig()
        {
            return new MachineSimulationIoConfig();
        }
    }

    public class MachineSimulationIoConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineSimulationIoConfig);
        }

        /// <summary>
        /// A missing count falls back to the default. The constructor then applies its own
        /// normalisation, so a zero count or an empty or missing instance list also ends up at the
        /// defaults.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);
            var gpioCount = jo.ReadProperty("GpioCount", MachineSimulationIoConfig.DefaultGpioCount);
            var instances = jo.ReadList<string>("Instances");
            return new MachineSimulationIoConfig(gpioCount, instances);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is MachineSimulationIoConfig conf))
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteTypeProperty(conf);
            writer.WriteProperty("GpioCount", conf.GpioCount);
            writer.WriteArray("Instances", conf.Instances, serializer);
            writer.WriteEndObject();
        }
    }
}
