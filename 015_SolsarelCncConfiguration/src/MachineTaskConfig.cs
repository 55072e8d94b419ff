/*
 * Represents the TASK INI section: a fixed task name plus a configurable cycle time. AppendIniData
 * lets the IniSection base write first, then appends the two keys.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Newtonsoft.Json;

using Solsarel.Core;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineTaskConfigJsonConverter))]
    public class MachineTaskConfig
        : IniSection, IMachineComponentConfig
    {
        public String ComponentConfigTitle => "Task";
        public Int32 ComponentOutputPriority => Int32.MinValue;

        public IniTitledProperty<String> Task { get; }
        public IniTitledProperty<Double> CycleTime { get; }

        public MachineTaskConfig(Double cycletime)
        {
            // The section title is set before any output so that the base AppendIniData can use
            // it.
            IniSectionTitle = "TASK";

            // Always "milltask": it is neither a constructor parameter nor part of the JSON.
            Task = new IniTitledProperty<String>(
                "Task", "TASK", "milltask");

            CycleTime = new IniTitledProperty<Double>(
                "Cycle Time", "CYCLE_TIME", cycletime);
        }

        public override void AppendIniData(StringBuilder sb, 
            IEnumerable<ConfigKvp> opts)
        {
            // The base output comes first, so the keys below follow whatever the section base
            // writes.
            base.AppendIniData(sb, opts);

            Task.AppendDefault(sb);

            CycleTime.AppendDouble(sb);
        }

        public static MachineTaskConfig GetDefaultConfig()
        {
            // 0.01 is the default here. A JSON object with no CycleTime instead yields 0.0 through
            // the converter.
            return new MachineTaskConfig(0.01);
        }
    }
}
