/*
 * Groups any number of logic gates into one machine component titled Logic Gates and fans each HAL
 * call out to the gates in list order. Functions and Depends are rebuilt from the gates on every
 * read. The instantiate and entry passes both walk the same list, so each gate's newinst line and
 * its net lines appear in matching order. Overlaying merges the two gate lists, and the JSON form
 * is a type property plus a Gates array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [JsonConverter(typeof(MachineLogicGatesConfigJsonConverter))]
    public class MachineLogicGatesConfig : IMachineComponentConfig, IHalModule, IHalEntry, IOverlayableConfig
    {
        public string ComponentConfigTitle => "Logic Gates";

        public int ComponentOutputPriority => 400;

        /// <summary>
        /// The read-only wrapper stops callers from adding gates; the list is filled only by the
        /// constructor.
        /// </summary>
        public IReadOnlyCollection<MachineLogicGateConfig> Gates => gates_.AsReadOnly();
        private readonly List<MachineLogicGateConfig> gates_ = new List<MachineLogicGateConfig>();

        /// <summary>
        /// The group has no HAL module or prefix of its own; only the gates it holds create
        /// instances.
        /// </summary>
        public string ModuleName => string.Empty;
        public string InstancePrefix => string.Empty;
        public IEnumerable<MachineHalFunctConfig> Functions
        {
            get
            {
                // A new list is built on every read from the current gates; with no gates it is
                // empty.
                var funcs = new List<MachineHalFunctConfig>();
                foreach (var gate in Gates)
                    funcs.AddRange(gate.Functions);

                return funcs;
            }
        }

        public IEnumerable<Type> Depends
        {
            get
            {
                var depends = new List<Type>();
                foreach (var gate in Gates)
                    depends.AddRange(gate.Depends);

                return depends;
            }
        }

        public MachineLogicGatesConfig(IEnumerable<MachineLogicGateConfig> gates = null)
        {
            // A null sequence leaves the group empty, which is the state GetDefaultConfig
            // produces.
            if (gates != null)
                foreach (var gate in gates)
                    gates_.Add(gate);
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            for (var i = 0; i < gates_.Count; i++)
            {
                gates_[i].AppendHalEntry(sb, commonComponents, opts);

                // A blank line separates consecutive gates, with none after the last, so three
                // gates give two separators.
                if (i < gates_.Count - 1)
                    sb.AppendUnixNewLine();
            }
        }

        public static MachineLogicGatesConfig GetDefaultConfig()
        {
            return new MachineLogicGatesConfig();
        }

        public object OverlayOnBase(object baseConfig)
        {
            // With no base, the group returns itself.
            if (baseConfig == null)
                return this;

            var baseCfg = (MachineLogicGatesConfig)baseConfig;
            // Gates from both sides are merged by the list overload of the helper, which is given
            // the member name InstanceName for matching.
            return new MachineLogicGatesConfig(OverlayHelpers.OverlayOnBase(Gates, baseCfg.Gates, "InstanceName"));
        }

        public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            foreach (var gate in Gates)
                gate.AppendHalModuleInstantiate(sb, opts);
        }
    }

    public class MachineLogicGatesConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(MachineLogicGatesConfig);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObj = JObject.Load(reader);
            return new MachineLogicGatesConfig(jObj.ReadList<MachineLogicGateConfig>("Gates"));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is MachineLogicGatesConfig config))
                return;

            writer.WriteStartObject();
            // A type property is written first, followed by the Gates array when present.
            writer.WriteTypeProperty<MachineLogicGatesConfig>(config);
            
            if (config.Gates != null)
                writer.WriteArray("Gates", config.Gates, serializer);
            
            writer.WriteEndObject();
        }
    }
}
