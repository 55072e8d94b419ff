/*
 * Holds one named HAL signal with a pin type and a fixed value, and writes the two halcmd lines
 * that create the signal and set it. All three strings are trimmed on construction. Only a fully
 * populated entry produces output. OverlayOnBase merges an entry over a base entry property by
 * property, using the default config as a third reference, and the JSON converter stores the three
 * strings.
 */
using System;
using System.Text;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using System.Diagnostics.CodeAnalysis;

namespace Solsarel.Cnc.Configuration
{
    [SuppressMessage("Style", "IDE1006:Naming Styles", Justification = "Controls json serializer")]
    [JsonConverter(typeof(MachineStaticHalSignalConfigJsonConverter))]
    public class MachineStaticHalSignalConfig : IOverlayableConfig
    {
        public TitledProperty<string> Name { get; }
        public TitledProperty<string> PinType { get; }
        public TitledProperty<string> Value { get; }

        /// <summary>
        /// Trimming keeps stray spaces out of the generated commands; a null argument stays null
        /// rather than becoming empty.
        /// </summary>
        public MachineStaticHalSignalConfig(
            string name,
            string pinType,
            string value)
        {
            Name = new TitledProperty<string>("Signal Name", name?.Trim());
            PinType = new TitledProperty<string>("Pin Type", pinType?.Trim());
            Value = new TitledProperty<string>("Value", value?.Trim());
        }

        /// <summary>
        /// For example, name "estop-ok", type "bit" and value "1" give "newsig estop-ok bit" then
        /// "sets estop-ok 1". If any of the three is blank, nothing is written, so a half-edited
        /// entry is silently dropped.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb)
        {
            if (string.IsNullOrWhiteSpace(Name.Value) ||
                string.IsNullOrWhiteSpace(PinType.Value) ||
                string.IsNullOrWhiteSpace(Value.Value))
            {
                return;
            }

            sb.AppendUnixLine($"newsig {Name.Value} {PinType.Value}");
            sb.AppendUnixLine($"sets {Name.Value} {Value.Value}");
        }

        public static MachineStaticHalSignalConfig GetDefaultConfig()
        {
            return new MachineStaticHalSignalConfig(string.Empty, "bit", string.Empty);
        }

        /// <summary>
        /// A null base returns this instance itself. Otherwise each property goes to
        /// OverlayHelpers.OverlayOnBase with the base's and the default config's matching property,
        /// and a new instance is built from the results. A base of any other type throws
        /// InvalidCastException at the cast.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }
            var defconf = MachineStaticHalSignalConfig.GetDefaultConfig();
            var basec = (MachineStaticHalSignalConfig)baseConfig;
            return new MachineStaticHalSignalConfig(
                OverlayHelpers.OverlayOnBase(Name, basec.Name, defconf.Name),
                OverlayHelpers.OverlayOnBase(PinType, basec.PinType, defconf.PinType),
                OverlayHelpers.OverlayOnBase(Value, basec.Value, defconf.Value));
        }
    }

    public class MachineStaticHalSignalConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineStaticHalSignalConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);
            var name = jo.ReadProperty("Name", string.Empty);
            // The "bit" fallback matches GetDefaultConfig, so an entry saved without a pin type
            // reads back as a bit signal.
            var pinType = jo.ReadProperty("PinType", "bit");
            var value = jo.ReadProperty("Value", string.Empty);
            return new MachineStaticHalSignalConfig(name, pinType, value);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is MachineStaticHalSignalConfig item))
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty("Name", item.Name);
            writer.WriteProperty("PinType", item.PinType);
            writer.WriteProperty("Value", item.Value);
            writer.WriteEndObject();
        }
    }
}
