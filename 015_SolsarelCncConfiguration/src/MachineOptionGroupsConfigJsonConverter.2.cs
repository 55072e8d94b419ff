/*
 * Converts MachineOptionGroupsConfig to and from a JSON object. On read, the object is loaded and
 * its Groups list is passed to the constructor. On write, a type property is emitted first, and
 * the Groups array is added only when it holds at least one item.
 */
using Solsarel.Core;
using System;
using System.Linq;
using System.Reactive.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration
{
    public class MachineOptionGroupsConfigJsonConverter
        : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Solsarel.Cnc.Configuration.MachineOptionGroupsConfig));
        }

        public override object ReadJson(
            JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer
        )
        {
            var jsonObject = JObject.Load(reader);

            return new MachineOptionGroupsConfig(
                JsonHelpers.ReadList<MachineOptionGroupConfig>(jsonObject, nameof(MachineOptionGroupsConfig.Groups))
            );
        }

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer
        )
        {
            var oa = (value as MachineOptionGroupsConfig);
            // A null value, or one of another type, makes this return before WriteStartObject, so
            // nothing at all is written for it.
            if (oa == null)
            {
                return;
            }

            writer.WriteStartObject();
            JsonHelpers.WriteTypeProperty<MachineOptionGroupsConfig>(writer, oa);

            // An empty group list is left out rather than written as an empty array.
            if ((oa.Groups != null)
                && (oa.Groups.Any()))
            {
                JsonHelpers.WriteArray<MachineOptionGroupConfig>(
                    writer, nameof(MachineOptionGroupsConfig.Groups), oa.Groups, serializer
                );
            }

            writer.WriteEndObject();
        }
    }
}
