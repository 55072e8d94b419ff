/*
 * Converts MachineMainConfig to and from a JSON object. Reading turns each property into a
 * constructor argument and fills in a fallback for any key that is absent. Writing emits the same
 * property names, so a written file reads back to an equivalent object.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Solsarel.Cnc.Configuration
{
    public class MachineMainConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineMainConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobject = JObject.Load(reader);
            // A missing property falls back to an empty string, or to 0 for DebugLevel, so a
            // sparse file still builds a config.
            var machineName = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineMainConfig.MachineName), string.Empty);
            var description = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineMainConfig.Description), string.Empty);
            var debugLevel = JsonHelpers.ReadProperty<int>(jobject, nameof(MachineMainConfig.DebugLevel), 0);
            var baseConfigPath = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineMainConfig.BaseConfigPath), string.Empty);
            // Components are read as the interface type. Component converters in this document,
            // such as the motion one, write a type property first.
            var components = JsonHelpers.ReadList<IMachineComponentConfig>(jobject, nameof(MachineMainConfig.Components));
            // The constructor takes baseConfigPath before debugLevel, which is a different order
            // from the reads above.
            var mmc = new MachineMainConfig(machineName, description, baseConfigPath, debugLevel, components);
            return mmc;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var mmc = value as MachineMainConfig;
            // Only a MachineMainConfig is written; any other value returns before the object is
            // opened.
            if (mmc == null) return;
            writer.WriteStartObject();
            // MachineName and DebugLevel go through IniJsonHelpers, while Description and
            // BaseConfigPath go through JsonHelpers.
            IniJsonHelpers.WriteProperty(writer, nameof(mmc.MachineName), mmc.MachineName);
            JsonHelpers.WriteProperty(writer, nameof(mmc.Description), mmc.Description);
            IniJsonHelpers.WriteProperty(writer, nameof(mmc.DebugLevel), mmc.DebugLevel);
            JsonHelpers.WriteProperty(writer, nameof(mmc.BaseConfigPath), mmc.BaseConfigPath);
            // A null component list leaves the Components key out entirely.
            if (mmc.Components != null)
            {
                JsonHelpers.WriteArray(writer, nameof(mmc.Components), mmc.Components, serializer);
            }
            writer.WriteEndObject();
        }
    }
}
