using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Stores axes configuration.
    /// </summary>
    [JsonConverter(typeof(MachineAxesConfigJsonConverter))]
    public class MachineAxesConfig : IMachineComponentConfig, IIniData, IHalEntry, IOverlayableConfig, IEthercatSlaveConfigParent
    {
        private readonly List<MachineAxisConfig> axes_;

        public string ComponentConfigTitle => "Axes";

        public int ComponentOutputPriority => 900;

        public IReadOnlyCollection<MachineAxisConfig> Axes => axes_.AsReadOnly();

        public MachineAxesConfig(IEnumerable<MachineAxisConfig> axes = null)
        {
            if (axes != null)
            {
                // Axes are kept sorted by Index, so the serialized order and the overlay result do
                // not depend on input order.
                axes_ = axes.OrderBy(x => x.Index.Value).ToList();
            }
            else
            {
                axes_ = new List<MachineAxisConfig>();
            }
        }

        /// <summary>
        /// Build the joint-indexed list of axes to emit. Entries are placed at their
        /// kinematic joint position. If any joint positions are missing from
        /// the configured axes (e.g. only joints 0 and 1 are present), placeholders
        /// are inserted at the gap positions so the sequence is contiguous.
        /// </summary>
        public IReadOnlyList<MachineAxisConfig> GetEmittedAxes()
        {
            var byJoint = new SortedDictionary<int, MachineAxisConfig>();
            foreach (var axis in axes_)
            {
                int joint = TrivkinsAxisMap.JointForCoordinate(axis.Coordinate.Value);
                if (joint < 0)
                {
                    // Coordinate has no trivkins joint.
                    // Fall back to the axis's configured index as its emitted slot.
                    joint = axis.Index.Value;
                }
                // When two axes map to the same joint, the later one in Index order replaces the
                // earlier one.
                byJoint[joint] = axis;
            }

            var emitted = new List<MachineAxisConfig>();
            if (byJoint.Count == 0)
            {
                return emitted;
            }

            // Example: axes on joints 0 and 2 yield three entries, with a placeholder for joint 1.
            int maxJoint = byJoint.Keys.Max();
            for (int j = 0; j <= maxJoint; j++)
            {
                emitted.Add(byJoint.TryGetValue(j, out var axis) ? axis : MachineAxisConfig.CreatePlaceholder(j));
            }
            return emitted;
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            var emittedAxes = GetEmittedAxes();
            for (var a = 0; a < emittedAxes.Count; a++)
            {
                emittedAxes[a].AppendHalEntry(sb, commonComponents, opts);
                if (a < (emittedAxes.Count - 1))
                {
                    sb.AppendUnixNewLine();
                }
            }
        }
        
        public static MachineAxesConfig GetDefaultConfig()
        {
            return new MachineAxesConfig();
        }
        
        public void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // Unlike the HAL output, each axis is followed by a newline, including the last one.
            foreach (var ax in GetEmittedAxes())
            {
                ax.AppendIniData(sb, opts);
                sb.AppendUnixNewLine();
            }
        }

        /// <summary>
        /// Merges this instance with the given base configuration. Only non-default properties
        /// on this instance will override properties on the <paramref name="baseConfig" /> parameter. The properties
        /// defined on this instance that are set to the default value, will instead use the values from the
        /// <paramref name="baseConfig" /> parameter (provided they are not also default values).
        /// </summary>
        /// <param name="baseConfig">The base configuration to overlay on top of.</param>
        /// <returns>
        /// A new instance representing the resulting merged configuration.
        /// </returns>
        public object OverlayOnBase(object? baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }

            var axesConfigToMergeInto = (MachineAxesConfig)baseConfig;
            // Axes are merged by Index, and the constructor then sorts the result again.
            var configToReturn = new MachineAxesConfig(OverlayHelpers.OverlayOnBase(Axes, axesConfigToMergeInto.Axes, "Index.Value"));
            return configToReturn;
        }

        public IEnumerable<IEthercatSlaveConfig> GetChildEthercatSlaveConfigs()
        {
            var toReturn = new List<IEthercatSlaveConfig>();
            // The stored axes are used rather than the emitted list, so placeholders never
            // contribute slave configs.
            foreach (var axis in axes_)
            {
                toReturn.AddRange(axis.GetChildEthercatSlaveConfigs());
            }

            return toReturn;
        }
    }

    public class MachineAxesConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(MachineAxesConfig);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var jsonObj = JObject.Load(reader);
            var axes = jsonObj.ReadList<MachineAxisConfig>("Axes");
            var returningConfig = new MachineAxesConfig(axes);
            return returningConfig;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            var config = value as MachineAxesConfig;
            if (config == null)
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteTypeProperty(config);
            if (config.Axes != null)
            {
                writer.WriteArray("Axes", config.Axes, serializer);
            }

            writer.WriteEndObject();
        }
    }
}
