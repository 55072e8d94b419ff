using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Lifter
{
    /// <summary>
    /// Settings of one lifter: the position-dependent output "lift&lt;index&gt;" switches at the
    /// center position, with a dead band from center + negative offset to center + positive
    /// offset. Values are in <see cref="Units"/>. Serialized only through LifterConfigJsonConverter.
    /// </summary>
    [JsonConverter(typeof(LifterConfigJsonConverter))]
    public class LifterConfig
    {
        public TitledProperty<int> Index { get; }

        public TitledProperty<bool> Enabled { get; }

        public TitledProperty<UnitDetail> Units { get; }

        public TitledProperty<double> CenterPosition { get; }

        public TitledProperty<double> PositiveOffset { get; }

        public TitledProperty<double> NegativeOffset { get; }

        /// <param name="lifter">Lifter number, matching the output "lift&lt;number&gt;".</param>
        /// <param name="fireEcho">Whether the lifter is enabled.</param>
        /// <param name="distanceUnit">Units of the three distances.</param>
        /// <param name="distanceBegin">Center position.</param>
        /// <param name="distanceEnd">Positive dead-band offset from center.</param>
        /// <param name="distanceDelta">Negative dead-band offset from center.</param>
        public LifterConfig(int lifter, bool fireEcho, UnitDetail distanceUnit, double distanceBegin, double distanceEnd,
            double distanceDelta)
        {
            Index = new TitledProperty<int>("Lifter Number", lifter);
            Enabled = new TitledProperty<bool>("Enable Lifter", fireEcho);
            Units = new TitledProperty<UnitDetail>("Units", distanceUnit ?? throw new ArgumentNullException(nameof(distanceUnit)));
            CenterPosition = new TitledProperty<double>("Lifter Position", distanceBegin);
            PositiveOffset = new TitledProperty<double>("Positive Deadband Offset", distanceEnd);
            NegativeOffset = new TitledProperty<double>("Negative Deadband Offset", distanceDelta);
        }

        /// <summary>
        /// Lifter 1, disabled, all distances zero.
        /// </summary>
        public static LifterConfig GetDefaultConfig(UnitDetail linear) =>
            new LifterConfig(1, false, linear, 0d, 0d, 0d);

        /// <summary>
        /// The distances multiplied by the conversion to the new units; the same instance when the
        /// units already match.
        /// </summary>
        public LifterConfig GetInNewUnits(UnitDetail linear)
        {
            if (linear == null)
            {
                throw new ArgumentNullException(nameof(linear));
            }

            if (linear == Units.Value)
            {
                return this;
            }

            var factor = Units.Value.GetConversionTo(linear);
            return new LifterConfig(Index.Value, Enabled.Value, linear, CenterPosition.Value * factor,
                PositiveOffset.Value * factor, NegativeOffset.Value * factor);
        }

        /// <summary>
        /// Converts no values: the unit is replaced by the provider's unit with the same
        /// abbreviation.
        /// </summary>
        public LifterConfig ResolveConfigUnits(IUnitDetailProvider unitProvider)
        {
            if (unitProvider == null)
            {
                throw new ArgumentNullException(nameof(unitProvider));
            }

            return new LifterConfig(Index.Value, Enabled.Value, unitProvider.GetUnitByAbbreviation(Units.Value.Abbreviation),
                CenterPosition.Value, PositiveOffset.Value, NegativeOffset.Value);
        }
    }

    /// <summary>
    /// JSON keys come from nameof; the unit is written whole so it can be resolved on load.
    /// </summary>
    public class LifterConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(LifterConfig);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var jsonObject = JObject.Load(reader);
            return new LifterConfig(
                jsonObject.ReadProperty(nameof(LifterConfig.Index), default(int)),
                jsonObject.ReadProperty(nameof(LifterConfig.Enabled), default(bool)),
                jsonObject.ReadProperty(nameof(LifterConfig.Units), new UnitDetail()),
                jsonObject.ReadProperty(nameof(LifterConfig.CenterPosition), default(double)),
                jsonObject.ReadProperty(nameof(LifterConfig.PositiveOffset), default(double)),
                jsonObject.ReadProperty(nameof(LifterConfig.NegativeOffset), default(double)));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (!(value is LifterConfig config))
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty(nameof(LifterConfig.Index), config.Index);
            writer.WriteProperty(nameof(LifterConfig.Enabled), config.Enabled);
            writer.WriteProperty(nameof(LifterConfig.Units), config.Units, serializer);
            writer.WriteProperty(nameof(LifterConfig.CenterPosition), config.CenterPosition);
            writer.WriteProperty(nameof(LifterConfig.PositiveOffset), config.PositiveOffset);
            writer.WriteProperty(nameof(LifterConfig.NegativeOffset), config.NegativeOffset);
            writer.WriteEndObject();
        }
    }
}
