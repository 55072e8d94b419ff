using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// All tool changer configuration, which includes the tool probe, the tool change-point position, etc.
    /// </summary>
    [JsonConverter(typeof(ToolChangerConfigJsonConverter))]
    public class ToolChangerConfig
    {
        /// <summary>
        /// Gets a titled property that describes where the machine should move to when a tool change
        /// requires that the user perform a manual tool change.
        /// </summary>
        public TitledProperty<UnitizedPosition> ManualChangeLocation { get; }

        /// <summary>
        /// Gets a titled property that describes the automatic managing of the indicator that messages
        /// the machine to accept manual tool changes.
        /// </summary>
        public TitledProperty<bool> AutomaticallyAcceptManualChange { get; }

        /// <summary>
        /// Gets the configuration of the tool probe, or null if no tool probe is installed.
        /// </summary>
        public ToolProbeConfig ProbeConfig { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolChangerConfig"/>
        /// class with the given values.
        /// </summary>
        /// <param name="manualChangeLocation">The manual change location to move to.</param>
        /// <param name="automaticallyAcceptManualChange">The value indicating whether to automatically
        /// accept manual tool changes.</param>
        /// <param name="probeConfig">The tool probe configuration.</param>
        public ToolChangerConfig(
            UnitizedPosition manualChangeLocation,
            bool automaticallyAcceptManualChange,
            ToolProbeConfig probeConfig)
        {
            // The titles are fixed display strings, while the values are stored exactly as passed
            // in.
            ManualChangeLocation = new TitledProperty<UnitizedPosition>(
                "Manual Change Location", manualChangeLocation);
            AutomaticallyAcceptManualChange = new TitledProperty<bool>(
                "Automatically Accept Manual Tool Change", automaticallyAcceptManualChange);
            // Null is kept as-is and means no tool probe is installed. Callers below propagate
            // null with "?.".
            ProbeConfig = probeConfig;
        }

        /// <summary>
        /// Creates a configuration with default values.
        /// </summary>
        /// <param name="linear">The linear unit.</param>
        /// <param name="angular">The angular unit.</param>
        /// <returns>The configuration with default values.</returns>
        public static ToolChangerConfig GetDefaultConfig(UnitDetail linear, UnitDetail angular) =>
            new ToolChangerConfig(
                new UnitizedPosition(linear, angular, default(Solsarel.Core.Numeric.Position)),
                false, null);

        /// <summary>
        /// Resolves the units of the setup config.
        /// </summary>
        /// <param name="unitProvider">The unit provider.</param>
        /// <returns>The resolved setup config.</returns>
        public ToolChangerConfig ResolveConfigUnits(IUnitDetailProvider unitProvider)
        {
            // The unit provider is required because every unit is looked up again by its
            // abbreviation.
            if (unitProvider == null)
            {
                throw new ArgumentNullException(nameof(unitProvider));
            }

            // Only the unit objects are swapped for the provider's instances with the same
            // abbreviation. Position numbers are copied unchanged, not converted. A null probe
            // config stays null.
            return new ToolChangerConfig(
                new UnitizedPosition(unitProvider.GetUnitByAbbreviation(ManualChangeLocation.Value.LinearUnits.Abbreviation),
                unitProvider.GetUnitByAbbreviation(ManualChangeLocation.Value.AngularUnits.Abbreviation),
                ManualChangeLocation.Value.Position),
                AutomaticallyAcceptManualChange.Value,
                ProbeConfig?.ResolveConfigUnits(unitProvider));
        }

        /// <summary>
        /// Gets the given config in a new set of units.
        /// </summary>
        /// <param name="linearUnit">The linear unit.</param>
        /// <param name="angularUnit">The angular unit.</param>
        /// <returns>The given config, in a new set of units.</returns>
        public ToolChangerConfig GetInNewUnits(UnitDetail linearUnit, UnitDetail angularUnit)
        {
            // Unlike ResolveConfigUnits, this converts the position values into the new units. The
            // accept flag is copied as-is.
            return new ToolChangerConfig(
                ManualChangeLocation.Value.GetInNewUnits(linearUnit, angularUnit),
                AutomaticallyAcceptManualChange.Value,
                ProbeConfig?.GetInNewUnits(linearUnit, angularUnit));
        }
    }

    /// <summary>
    /// JSON converter for <see cref="ToolChangerConfig"/>.
    /// </summary>
    public class ToolChangerConfigJsonConverter : JsonConverter
    {
        /// <summary>
        /// Gets a value indicating whether this converter can convert the given
        /// type or not.
        /// </summary>
        /// <param name="objectType">The object type.</param>
        /// <returns>A value indicating whether this converter can convert the given
        /// type or not.</returns>
        public override bool CanConvert(Type objectType)
        {
            // Only the exact type matches, so a derived class would not use this converter.
            return objectType == typeof(ToolChangerConfig);
        }

        /// <summary>
        /// Reads the JSON contents from the given reader and turns into the given object.
        /// </summary>
        /// <param name="reader">The reader.</param>
        /// <param name="objectType">The object type.</param>
        /// <param name="existingValue">The object to use, if already initialized.</param>
        /// <param name="serializer">The serializer.</param>
        /// <returns>The deserialized object.</returns>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first so properties can be read by name in any order.
            var o = JObject.Load(reader);
            // JSON keys come from nameof. Renaming a property changes the key both read and
            // written, so files written under the old name would no longer match.
            var manualChangeLocation = JsonHelpers.ReadProperty(o, nameof(ToolChangerConfig.ManualChangeLocation),
                default(UnitizedPosition));
            // The fallback passed here is false.
            var autoAcceptChange = JsonHelpers.ReadProperty(o, nameof(ToolChangerConfig.AutomaticallyAcceptManualChange),
                default(bool));
            // The fallback passed here is null, matching the "no tool probe installed" meaning of
            // ProbeConfig.
            var probeConfig = JsonHelpers.ReadProperty(o, nameof(ToolChangerConfig.ProbeConfig),
                default(ToolProbeConfig));
            // Values are passed through the public constructor, so the display titles are always
            // recreated rather than read from JSON.
            return new ToolChangerConfig(manualChangeLocation, autoAcceptChange, probeConfig);
        }

        /// <summary>
        /// Writes the given tool changer config object to the given JSON writer object
        /// with the given serializer.
        /// </summary>
        /// <param name="writer">The JSON writer.</param>
        /// <param name="value">The value to convert and add to the JSON document.</param>
        /// <param name="serializer">The serializer.</param>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }
            // Any value that is not a ToolChangerConfig, including null, writes nothing at all,
            // not even a JSON null.
            if (!(value is ToolChangerConfig config))
            {
                return;
            }
            // Keys are written in the same order as the constructor parameters. The reader looks
            // them up by name, so the order does not matter for reading.
            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, nameof(ToolChangerConfig.ManualChangeLocation), config.ManualChangeLocation, serializer);
            JsonHelpers.WriteProperty(writer, nameof(ToolChangerConfig.AutomaticallyAcceptManualChange), config.AutomaticallyAcceptManualChange);
            JsonHelpers.WriteProperty(writer, nameof(ToolChangerConfig.ProbeConfig), config.ProbeConfig, serializer);
            writer.WriteEndObject();
        }
    }
}
