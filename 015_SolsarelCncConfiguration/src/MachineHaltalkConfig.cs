/*
 * Registers the haltalk user-space module. Its only HAL output is a "loadusr -W haltalk" line, and
 * it has no functions, dependencies or instance prefix. The converter writes only a type tag, and
 * reading always returns a new instance.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineHaltalkConfigJsonConverter))]
    public class MachineHaltalkConfig : IHalModule, IMachineComponentConfig
    {
        // Only required as there must be a priority...
        public string ComponentConfigTitle => "Hal Talk";

        /// <summary>
        /// int.MinValue is the smallest int value, used here as this config's output priority.
        /// </summary>
        public int ComponentOutputPriority => int.MinValue;

        public string ModuleName => "haltalk";

        public string InstancePrefix => string.Empty;

        /// <summary>
        /// These are null rather than empty, so callers must handle null.
        /// </summary>
        public IEnumerable<Type> Depends => null;

        public IEnumerable<MachineHalFunctConfig> Functions => null;

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            // "-W" makes halcmd wait until the loaded component is ready before it goes on.
            sb.AppendUnixLine($"loadusr -W {ModuleName}");
        }
    }

    // Serlializer for machine configuration....
    public class MachineHaltalkConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineHaltalkConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // No settings are stored, so a fresh instance is returned whatever the JSON holds.
            return new MachineHaltalkConfig();
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var cfg = value as MachineHaltalkConfig;
            if (cfg == null)
            {
                return;
            }

            writer.WriteStartObject();

            writer.WriteTypeProperty(cfg);

            writer.WriteEndObject();
        }
    }
}
