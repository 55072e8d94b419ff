/*
 * Models the I/O controller section of the INI file, titled EMCIO, with a fixed EMCIO key of io, a
 * cycle time and a tool table path. AppendIniData writes these three keys after the base section
 * data, with the cycle time written through the double formatter. The JSON converter stores only
 * the cycle time and tool table, because the constructor always sets the io value itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineIoConfigJsonConverter))]
    public class MachineIoModConfig : IniSection, IMachineComponentConfig
    {
        /// <summary>
        /// Holds 10 to the power 6, that is 1,000,000, as a public static field that callers can
        /// reassign.
        /// </summary>
        public static double CYCLE_SCALED_VAR = Math.Pow(10, 6);

        public string ComponentConfigTitle => "Io";

        public int ComponentOutputPriority => int.MinValue;

        public IniTitledProperty<string> Io { get; }

        public IniTitledProperty<double> CycleTime { get; }

        public IniTitledProperty<string> ToolTable { get; }

        public MachineIoModConfig(double cycletime, string tooltable)
        {
            IniSectionTitle = "EMCIO";

            // The io value is not a parameter, so every instance writes the same EMCIO entry.
            Io = new IniTitledProperty<string>("Io", "EMCIO", "io");
            CycleTime = new IniTitledProperty<double>("Cycle Time", "CYCLE_TIME", cycletime);
            ToolTable = new IniTitledProperty<string>("Tool Table", "TOOL_TABLE", tooltable);
        }

        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            base.AppendIniData(sb, opts);

            Io.AppendDefault(sb);
            CycleTime.AppendDouble(sb);
            ToolTable.AppendDefault(sb);
        }

        public static MachineIoModConfig GetDefaultConfig()
        {
            // Defaults: a cycle time of 0.1 and the tool table nc/tool.tbl.
            return new MachineIoModConfig(0.1, "nc/tool.tbl");
        }
    }

    public class MachineIoConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) =>
            objectType == typeof(MachineIoModConfig);

        public override object ReadJson(JsonReader reader,
            Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jo = JObject.Load(reader);

            // A missing CycleTime reads as 0.0 and a missing ToolTable as an empty string.
            var cycleTime = jo.ReadProperty("CycleTime", 0.0);
            var toolTable = jo.ReadProperty<string>("ToolTable", string.Empty);

            return new MachineIoModConfig(cycleTime, toolTable);
        }

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value is MachineIoModConfig cfg)
            {
                writer.WriteStartObject();

                JsonHelpers.WriteTypeProperty<MachineIoModConfig>(writer, cfg);
                IniJsonHelpers.WriteProperty(writer, "CycleTime", cfg.CycleTime);
                IniJsonHelpers.WriteProperty(writer, "ToolTable", cfg.ToolTable);

                writer.WriteEndObject();
            }
        }
    }
}
