using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Configuration for the aux outputs.
    /// </summary>
    [JsonConverter(typeof(MachineAuxOutputsConfigJsonConverter))]
    public class MachineAuxOutputsConfig : IMachineComponentConfig, IHalEntry, IOverlayableConfig, IVariantTaggable, IOptionTaggable, IComponentOverlayIdentity, IGpioClaimProvider, IAllowMultipleInstances
    {
        public string ComponentConfigTitle => "Auxiliary Outputs";

        /// <summary>
        /// Output order relative to other machine components is decided by this priority.
        /// </summary>
        public int ComponentOutputPriority => 100;

        public IReadOnlyCollection<MachineAuxOutputConfig> Outputs => _outputs.AsReadOnly();

        /// <summary>
        /// Optional, outer dimension of the option scheme this block of outputs belongs to.
        /// Together with <see cref="OptionValueProp"/> it forms part of the overlay identity.
        /// </summary>
        public TitledProperty<string> OptionGroupProp { get; }

        /// <summary>
        /// Optional, inner dimension of the option scheme. See
        /// <see cref="OptionGroupProp"/>.
        /// </summary>
        public TitledProperty<string> OptionValueProp { get; }

        public string OptionGroup => OptionGroupProp.Value;

        public string OptionValue => OptionValueProp.Value;

        private readonly List<MachineAuxOutputConfig> _outputs = new();

        public MachineAuxOutputsConfig(
            IEnumerable<MachineAuxOutputConfig>? outputs = null,
            string? optionGroup = null,
            string? optionValue = null)
        {
            if (outputs != null)
            {
                foreach (var output in outputs)
                {
                    _outputs.Add(output);
                }
            }

            // Unlike the single output, these option strings are not trimmed.
            OptionGroupProp = new TitledProperty<string>("Option Group", optionGroup);
            OptionValueProp = new TitledProperty<string>("Option Value", optionValue);
        }

        public IEnumerable<object?> GetOverlayIdentity()
        {
            // Blocks with the same option group and value are treated as the same component when
            // overlaying, so several blocks with different tags can coexist.
            return new object?[] { typeof(MachineAuxOutputsConfig), OptionGroup, OptionValue };
        }

        public IEnumerable<GpioClaim> GetGpioClaims()
        {
            foreach (var output in _outputs)
            {
                // Pins of 256 or more are not claimed, matching the "not used" rule in
                // AppendHalEntry.
                if (output.Output != null && output.Output.GpioNum.Value < 256)
                {
                    yield return GpioClaim.From(output.Output,
                        $"{nameof(MachineAuxOutputsConfig)}.Outputs[user={output.UserOutputNumber.Value}].Output");
                }

                if (output.Fault != null && output.Fault.GpioNum.Value < 256)
                {
                    yield return GpioClaim.From(output.Fault,
                        $"{nameof(MachineAuxOutputsConfig)}.Outputs[user={output.UserOutputNumber.Value}].Fault");
                }
            }
        }

        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            for (var a = 0; a < _outputs.Count; a++)
            {
                _outputs[a].AppendHalEntry(sb, commonComponents, opts);
                // A blank line is placed between outputs, but not after the last one.
                if (a < (_outputs.Count - 1))
                {
                    sb.AppendUnixNewLine();
                }
            }
        }
        
        public static MachineAuxOutputsConfig GetDefaultConfig()
        {
            return new MachineAuxOutputsConfig();
        }

        /// <summary>
        /// Merges this instance with the given base configuration. Only non-default properties
        /// on this instance will override properties on the <paramref name="baseConfig" /> parameter. The properties
        /// defined on this instance that are set to the default value, will instead use the values from the
        /// <paramref name="baseConfig" /> parameter (provided they are not also default values).
        /// </summary>
        /// <param name="baseConfig">The base configuration to overlay on top of.</param>
        /// <returns>
        /// A new instance representing the resulting merged configuration.
        /// </returns>
        public object OverlayOnBase(object? baseConfig)
        {
            if (baseConfig == null)
            {
                return this;
            }

            var configToUse = (MachineAuxOutputsConfig)baseConfig;
            // Outputs are matched by user output number; those with equal numbers are merged and
            // the others are kept.
            var outputsMerged = OverlayHelpers.OverlayOnBase(Outputs, configToUse.Outputs, "UserOutputNumber.Value");
            return new MachineAuxOutputsConfig(outputsMerged,
                optionGroup: OptionGroup ?? configToUse.OptionGroup,
                optionValue: OptionValue ?? configToUse.OptionValue);
        }
    }

    public class MachineAuxOutputsConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof(MachineAuxOutputsConfig);
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
        {
            var jsonObj = JObject.Load(reader);
            var outputs = jsonObj.ReadList<MachineAuxOutputConfig>("Outputs");
            var optionGroup = jsonObj.ReadProperty<string?>("OptionGroupProp", null);
            var optionValue = jsonObj.ReadProperty<string?>("OptionValueProp", null);
            var returningConfig = new MachineAuxOutputsConfig(outputs, optionGroup, optionValue);
            return returningConfig;
        }

        public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
        {
            var config = value as MachineAuxOutputsConfig;
            if (config == null)
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteTypeProperty(config);
            if (config.Outputs != null)
            {
                writer.WriteArray("Outputs", config.Outputs, serializer);
            }

            if (!string.IsNullOrEmpty(config.OptionGroup))
            {
                writer.WriteProperty("OptionGroupProp", config.OptionGroupProp);
            }

            if (!string.IsNullOrEmpty(config.OptionValue))
            {
                writer.WriteProperty("OptionValueProp", config.OptionValueProp);
            }

            writer.WriteEndObject();
        }
    }
}
