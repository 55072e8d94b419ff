/*
 * Holds the list of GUI components and writes each one's HAL block in list order, each followed by
 * a new line. Components come from the constructor, filled from JSON or an overlay, and
 * AppendRuntimeComponent can add more later. OverlayOnBase merges two lists by matching
 * ComponentName. The converter writes a type tag and the Components array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineHalGuiCompsConfigJsonConverter))]
    public class MachineHalGuiCompsConfig : IMachineComponentConfig, IHalEntry, IOverlayableConfig
    {
        public string ComponentConfigTitle => "GUI Components";

        /// <summary>
        /// This fixed value of 200 is this config's output priority.
        /// </summary>
        public int ComponentOutputPriority => 200;

        public IReadOnlyCollection<MachineHalGuiCompConfig> Components => components_.AsReadOnly();
        private readonly List<MachineHalGuiCompConfig> components_ = new List<MachineHalGuiCompConfig>();

        /// <summary>
        /// A null argument gives an empty list; otherwise components keep their input order.
        /// </summary>
        public MachineHalGuiCompsConfig(IEnumerable<MachineHalGuiCompConfig> comps = null)
        {
            if (comps != null)
            {
                foreach (var c in comps)
                {
                    components_.Add(c);
                }
            }
        }

        /// <summary>
        /// Components added here become part of Components, so later output, overlays and JSON
        /// writes all include them.
        /// </summary>
        public void AppendRuntimeComponent(MachineHalGuiCompConfig component)
        {
            components_.Add(component);
        }

        /// <summary>
        /// Every component sees the same options and common components, so a CS1000 gateway option
        /// affects them all alike.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            foreach (var c in Components)
            {
                c.AppendHalEntry(sb, commonComponents, opts);
                sb.AppendUnixNewLine();
            }
        }

        public static MachineHalGuiCompsConfig GetDefaultConfig()
        {
            return new MachineHalGuiCompsConfig(null);
        }

        /// <summary>
        /// A null base returns this object as is. Otherwise a new list is built from both, and
        /// components with the same ComponentName are merged.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }

            // The cast throws InvalidCastException if the base is of another type.
            var o = (MachineHalGuiCompsConfig)baseConfig;
            return new MachineHalGuiCompsConfig(
                OverlayHelpers.OverlayOnBase<MachineHalGuiCompConfig>(Components, o.Components, "ComponentName")
            );
        }
    }

    public class MachineHalGuiCompsConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHalGuiCompsConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = JObject.Load(reader);

            // Each list item is read through the component's own JSON converter.
            var comps = jObject.ReadList<MachineHalGuiCompConfig>("Components");

            return new MachineHalGuiCompsConfig(comps);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cfg = value as MachineHalGuiCompsConfig;
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteTypeProperty(cfg);

            if (cfg.Components != null)
            {
                writer.WriteArray("Components", cfg.Components, serializer);
            }

            writer.WriteEndObject();
        }
    }
}
