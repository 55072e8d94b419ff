/*
 * Describes one HAL logic gate instance and emits its HAL lines. AppendHalModuleInstantiate writes
 * a newinst line using a module chosen from the operator. AppendHalEntry then wires the input and
 * output nets to that instance's pins. The constructor trims every name and registers one
 * servo-thread function, so Functions is settled when the object is built. OverlayOnBase merges
 * this gate with a base gate into a new instance, and the JSON converter below reads and writes
 * the same six values under their property names.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineLogicGateConfigJsonConverter))]
    public class MachineLogicGateConfig : IHalInstancedModule, IOverlayableConfig
    {
        /// <summary>
        /// Maps the operator to a HAL component name. Any value outside the four cases, such as an
        /// out-of-range integer cast in ReadJson, throws NotImplementedException whenever the name
        /// is read.
        /// </summary>
        public string ModuleName => LogicOperator.Value switch
        { 
            MachineLogicOperator.And => "and2",
            MachineLogicOperator.Or => "or2",
            MachineLogicOperator.Xor => "xor2",
            MachineLogicOperator.Not => "not",
            _ => throw new NotImplementedException()
        };
        
        public string InstancePrefix => InstanceName;
        /// <summary>
        /// A null override becomes the empty string, so InstanceName, InstancePrefix and the pin
        /// names built from it are never null.
        /// </summary>
        public string InstanceName => InstanceNameOverride.Value ?? string.Empty;

        public TitledProperty<int> Priority { get; }
        public TitledProperty<string> InstanceNameOverride { get; }

        public TitledProperty<MachineLogicOperator> LogicOperator { get; }
        public TitledProperty<string> InputNet1Name { get; }
        public TitledProperty<string> InputNet2Name { get; }
        public TitledProperty<string> OutputNetName { get; }

        public IEnumerable<MachineHalFunctConfig> Functions => funcs_;
        private readonly List<MachineHalFunctConfig> funcs_ = new List<MachineHalFunctConfig>();

        public IEnumerable<Type> Depends => depends_;
        private readonly List<Type> depends_ = new List<Type>();

        public MachineLogicGateConfig(string instanceNameOverride, int priority, MachineLogicOperator logicOperator, string inputNet1,
            string inputNet2, string outputNet)
        {
            // Trim is null-conditional, so a null name stays null instead of throwing;
            // GetDefaultConfig passes empty strings instead.
            InstanceNameOverride = new TitledProperty<string>("Instance Name", instanceNameOverride?.Trim());
            Priority = new TitledProperty<int>("Operation Priority", priority);
            LogicOperator = new TitledProperty<MachineLogicOperator>("Logic Operator", logicOperator);
            InputNet1Name = new TitledProperty<string>("Input 1 Net Name", inputNet1?.Trim());
            InputNet2Name = new TitledProperty<string>("Input 2 Net Name", inputNet2?.Trim());
            OutputNetName = new TitledProperty<string>("Output Net Name", outputNet?.Trim());
            
            // The function priority is offset from 250 by the gate priority, so priority 5 gives
            // 255. Priority.Value is read once here when the function entry is created.
            funcs_.Add(new MachineHalFunctConfig("funct", "servo-thread", 250 + Priority.Value));
        }

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine($"newinst {ModuleName} {InstanceName}");
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            // Not gates expose a single pin named in, while the two-input gates use in0 and in1.
            if(LogicOperator.Value != MachineLogicOperator.Not)
                HalHelpers.AppendHalNetConnection(sb, InputNet1Name.Value, $"{InstanceName}.in0");
            else
                HalHelpers.AppendHalNetConnection(sb, InputNet1Name.Value, $"{InstanceName}.in");

            // Not gates have no second input, so InputNet2Name is ignored for them.
            if (LogicOperator.Value != MachineLogicOperator.Not)
                HalHelpers.AppendHalNetConnection(sb, InputNet2Name.Value, $"{InstanceName}.in1");

            // Inputs join nets through AppendHalNetConnection, whereas the output goes through
            // AppendHalNewNetConnection.
            HalHelpers.AppendHalNewNetConnection(sb, OutputNetName.Value, $"{InstanceName}.out");
        }

        public static MachineLogicGateConfig GetDefaultConfig()
        {
            return new MachineLogicGateConfig(string.Empty, 0, MachineLogicOperator.And, 
                string.Empty, string.Empty, string.Empty);
        }

        /// <summary>
        /// With no base, this gate itself is returned rather than a new instance.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
                return this;

            // Each property is resolved from this gate's value, the base gate's value and a fresh
            // default config's value, and the result is a new gate.
            var defaults = GetDefaultConfig();
            // The cast throws InvalidCastException if the base is some other config type.
            var baseCfg = (MachineLogicGateConfig)baseConfig;
            
            return new MachineLogicGateConfig(
                OverlayHelpers.OverlayOnBase(InstanceNameOverride, baseCfg.InstanceNameOverride, defaults.InstanceNameOverride),
                OverlayHelpers.OverlayOnBase(Priority, baseCfg.Priority, defaults.Priority),
                OverlayHelpers.OverlayOnBase(LogicOperator, baseCfg.LogicOperator, defaults.LogicOperator),
                OverlayHelpers.OverlayOnBase(InputNet1Name, baseCfg.InputNet1Name, defaults.InputNet1Name),
                OverlayHelpers.OverlayOnBase(InputNet2Name, baseCfg.InputNet2Name, defaults.InputNet2Name),
                OverlayHelpers.OverlayOnBase(OutputNetName, baseCfg.OutputNetName, defaults.OutputNetName)
            );
        }

        public string GetInstanceName(object arg) => InstanceName;
    }

    public class MachineLogicGateConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(MachineLogicGateConfig);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObj = JObject.Load(reader);

            // Missing properties fall back to the same values GetDefaultConfig uses: empty names,
            // priority 0 and And.
            var instanceName = jObj.ReadProperty("InstanceNameOverride", string.Empty);
            var priority = jObj.ReadProperty("Priority", 0);
            // The operator is read as an integer and cast, so an unknown number is accepted here
            // and only fails later when ModuleName is read.
            var logicOperator = jObj.ReadProperty("LogicOperator", (int)MachineLogicOperator.And);
            var inputNet1 = jObj.ReadProperty("InputNet1Name", string.Empty);
            var inputNet2 = jObj.ReadProperty("InputNet2Name", string.Empty);
            var outputNet = jObj.ReadProperty("OutputNetName", string.Empty);

            return new MachineLogicGateConfig(instanceName, priority, (MachineLogicOperator)logicOperator, inputNet1, inputNet2, outputNet); 
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value of any other type produces no output at all, not even an empty object.
            if (!(value is MachineLogicGateConfig config))
                return;

            writer.WriteStartObject();
            
            // Unlike the gate list converter, no type property is written; the object holds only
            // these six values.
            writer.WriteProperty("InstanceNameOverride", config.InstanceNameOverride);
            writer.WriteProperty("Priority", config.Priority);
            writer.WriteProperty("LogicOperator", config.LogicOperator);
            writer.WriteProperty("InputNet1Name", config.InputNet1Name);
            writer.WriteProperty("InputNet2Name", config.InputNet2Name);
            writer.WriteProperty("OutputNetName", config.OutputNetName);
            
            writer.WriteEndObject();
        }
    }
}
