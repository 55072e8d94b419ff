/*
 * Groups the position-dependent output configs into one machine component with output priority
 * 400. It acts as a HAL module with no name of its own: function and dependency lists,
 * instantiation and HAL entries are all collected from each child in list order. For each child it
 * also declares five GUI pins, and after the loop it appends a single "posdepcomp" GUI component
 * holding all of them. Overlaying merges the child lists matched by InstanceName, and the JSON
 * converter stores the list under Outputs after a type property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    [Newtonsoft.Json.JsonConverter(typeof(MachinePositionDependentOutputsConfigJsonConverter))]
    public class MachinePositionDependentOutputsConfig
        : IMachineComponentConfig, IHalModule, IHalEntry, IOverlayableConfig
    {
        #region IMachineComponentConfig Members

        public string ComponentConfigTitle => "Position Dependent Outputs";

        public int ComponentOutputPriority => 400;

        #endregion IMachineComponentConfig Members

        /// <summary>
        /// A read-only view over the internal list, so it is never null.
        /// </summary>
        public IReadOnlyCollection<MachinePositionDependentOutputConfig> Outputs => outputs_.AsReadOnly();

        #region IHalModule Members

        public string ModuleName => String.Empty;

        public string InstancePrefix => String.Empty;

        /// <summary>
        /// A new list is built on each read. Two children give two "funct" entries, in child order.
        /// </summary>
        public IEnumerable<MachineHalFunctConfig> Functions
        {
            get
            {
                var funcs = new List<MachineHalFunctConfig>();
                foreach (var c in Outputs)
                {
                    funcs.AddRange(c.Functions);
                }

                return funcs;
            }
        }

        public IEnumerable<Type> Depends
        {
            get
            {
                var depends = new List<Type>();

                foreach (var c in Outputs)
                {
                    depends.AddRange(c.Depends);
                }

                return depends;
            }
        }

        public void AppendHalModuleInstantiate(
            StringBuilder sb, IEnumerable<ConfigKvp> opts
        )
        {
            foreach (var c in Outputs)
            {
                c.AppendHalModuleInstantiate(sb, opts);
            }
        }

        #endregion IHalModule Members

        /// <summary>
        /// Null, or leaving out the argument, gives an empty collection. The items are copied into
        /// the collection's own list in order, and duplicates are kept.
        /// </summary>
        public MachinePositionDependentOutputsConfig(
            IEnumerable<MachinePositionDependentOutputConfig> outputs = null
        )
        {
            if (outputs != null)
            {
                foreach (var output in outputs)
                {
                    outputs_.Add(output);
                }
            }
        }

        /// <summary>
        /// For each child, its pins are declared first and its HAL entry is written next, followed
        /// by a blank line. The shared GUI component comes last of all.
        /// </summary>
        public void AppendHalEntry(
            StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts
        )
        {
            var commp = new List<MachineHalGuiPinConfig>();
            for (int k = 0; k < outputs_.Count; ++k)
            {
                // The lowercased instance name gives pin names that match the net names the child
                // uses. For example, "PDO1" gives pdo1-center, pdo1-off-neg, pdo1-off-pos and
                // pdo1-force-val.
                var prefix = outputs_[k].InstanceName.ToLowerInvariant();

                // The three position values are float pins, force-val is s32 and user-force is a
                // bit.
                var pinCenter = new MachineHalGuiPinConfig(
                    $"{prefix}-center", $"{prefix}-center", "float", true
                );
                commp.Add(pinCenter);

                var pinOffNeg = new MachineHalGuiPinConfig(
                    $"{prefix}-off-neg", $"{prefix}-off-neg", "float", true
                );
                commp.Add(pinOffNeg);

                var pinOffPos = new MachineHalGuiPinConfig(
                    $"{prefix}-off-pos", $"{prefix}-off-pos", "float", true
                );
                commp.Add(pinOffPos);

                var pinForceVal = new MachineHalGuiPinConfig(
                    $"{prefix}-force-val", $"{prefix}-force-val", "s32", true
                );
                commp.Add(pinForceVal);

                var pinUserForce = new MachineHalGuiPinConfig(
                    $"{prefix}-user-force", $"{prefix}-user-force", "bit", true
                );
                commp.Add(pinUserForce);

                outputs_[k].AppendHalEntry(sb, commonComponents, opts);
                sb.AppendUnixNewLine();
            }

            // This is appended once, even when there are no outputs, in which case it gets an
            // empty pin list.
            var posDepComp = new MachineHalGuiCompConfig("posdepcomp", commp);
            posDepComp.AppendHalEntry(sb, commonComponents, opts);
        }

        public static MachinePositionDependentOutputsConfig GetDefaultConfig()
        {
            return new MachinePositionDependentOutputsConfig(null);
        }

        /// <summary>
        /// A null base returns this same instance, and a base of another type throws on the cast.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }

            var baseCfg = ((MachinePositionDependentOutputsConfig)baseConfig);

            // Children are matched between the two lists by the value of their InstanceName
            // property.
            var overlayOutputs = OverlayHelpers.OverlayOnBase(Outputs, baseCfg.Outputs, nameof(MachinePositionDependentOutputConfig.InstanceName));

            return new MachinePositionDependentOutputsConfig(overlayOutputs);
        }

        private readonly List<MachinePositionDependentOutputConfig> outputs_ = new List<MachinePositionDependentOutputConfig>();
    }

    public class MachinePositionDependentOutputsConfigJsonConverter
        : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return (objectType == typeof(Solsarel.Cnc.Configuration.MachinePositionDependentOutputsConfig));
        }

        /// <summary>
        /// Outputs is read as a list of child configs, and each child passes through its own
        /// converter.
        /// </summary>
        public override object ReadJson(
            JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer
        )
        {
            var jsonObject = JObject.Load(reader);
            return new MachinePositionDependentOutputsConfig(
                JsonHelpers.ReadList<MachinePositionDependentOutputConfig>(jsonObject, nameof(MachinePositionDependentOutputsConfig.Outputs))
            );
        }

        public override void WriteJson(
            JsonWriter writer, object value, JsonSerializer serializer
        )
        {
            var oa = (value as MachinePositionDependentOutputsConfig);
            if (oa == null)
            {
                return;
            }

            writer.WriteStartObject();
            JsonHelpers.WriteTypeProperty<MachinePositionDependentOutputsConfig>(writer, oa);

            // Outputs is never null, so the array is always written. An empty collection becomes
            // an empty array, unlike the Groups converter, which leaves an empty list out.
            if (oa.Outputs != null)
            {
                JsonHelpers.WriteArray<MachinePositionDependentOutputConfig>(
                    writer, nameof(MachinePositionDependentOutputsConfig.Outputs), oa.Outputs, serializer
                );
            }

            writer.WriteEndObject();
        }
    }
}
