/*
 * Converts MachineMotionConfig to and from JSON. The timing, DIO and kinematics values are stored
 * under their property names, and a type property is written first. Reading rebuilds the object
 * only through its constructor, so the fixed Motion property and the HAL function and dependency
 * lists come from the constructor rather than from the file.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
namespace Solsarel.Cnc.Configuration
{
    public class MachineMotionConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MachineMotionConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jobject = JObject.Load(reader);
            // Absent numeric keys become 0, not the values in GetDefaultConfig. For example, a
            // file without CommunicationTimeout yields 0 rather than 0.5.
            var timeout = JsonHelpers.ReadProperty<double>(jobject, nameof(MachineMotionConfig.CommunicationTimeout),
                0d);
            var waittime =
                JsonHelpers.ReadProperty<double>(jobject, nameof(MachineMotionConfig.CommunicationWait), 0d);
            var periodns = JsonHelpers.ReadProperty<int>(jobject, nameof(MachineMotionConfig.PeriodNs), 0);
            var numdio = JsonHelpers.ReadProperty<int>(jobject, nameof(MachineMotionConfig.NumDio), 0);
            // Kinematics alone has a non-zero fallback, "trivkins", which matches the default
            // config.
            var kins = JsonHelpers.ReadProperty<string>(jobject, nameof(MachineMotionConfig.Kinematics), "trivkins");
            var mmc = new MachineMotionConfig(timeout, waittime, periodns, numdio, kins);
            return mmc;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var mmc = value as MachineMotionConfig;
            if (mmc == null) return;
            writer.WriteStartObject();
            // The type property is written before any other key so that the object can be told
            // apart when read from a list of component interfaces.
            JsonHelpers.WriteTypeProperty<MachineMotionConfig>(writer, mmc);
            IniJsonHelpers.WriteProperty(writer, nameof(mmc.CommunicationTimeout), mmc.CommunicationTimeout);
            IniJsonHelpers.WriteProperty(writer, nameof(mmc.CommunicationWait), mmc.CommunicationWait);
            IniJsonHelpers.WriteProperty(writer, nameof(mmc.PeriodNs), mmc.PeriodNs);
            IniJsonHelpers.WriteProperty(writer, nameof(mmc.NumDio), mmc.NumDio);
            // Kinematics is a plain TitledProperty, so it goes through JsonHelpers instead of
            // IniJsonHelpers.
            JsonHelpers.WriteProperty(writer, nameof(mmc.Kinematics), mmc.Kinematics);
            writer.WriteEndObject();
        }
    }
}
