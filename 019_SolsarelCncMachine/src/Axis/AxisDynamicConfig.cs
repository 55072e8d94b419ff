/*
 * Holds one axis's limits and dynamics as titled values, converts them between units, and compares
 * them with a tolerance. Values come in through the constructor or the JSON converter. A loaded
 * config carries whatever unit the JSON held, or an empty one, and ResolveConfigUnits swaps in the
 * provider's unit with the same abbreviation. GetInNewUnits scales every value by one factor.
 * Equality compares index and unit exactly and the four doubles within the tolerance.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Axis
{
    /// <summary>
    /// Operator override of one axis's travel limits, maximum velocity and maximum acceleration,
    /// all in <see cref="Units"/> (per second for velocity, per second squared for acceleration).
    /// Serialized only through AxisDynamicConfigJsonConverter.
    /// </summary>
    [JsonConverter(typeof(AxisDynamicConfigJsonConverter))]
    public class AxisDynamicConfig : IEquatable<AxisDynamicConfig>
    {
        /// <summary>
        /// Values closer than 1/AxisDynamicScaledVariance count as equal.
        /// </summary>
        public const double AxisDynamicScaledVariance = 10000d;

        public TitledProperty<int> Index { get; }

        public UnitDetail Units { get; }

        public TitledProperty<double> MinLimit { get; }

        public TitledProperty<double> MaxLimit { get; }

        public TitledProperty<double> MaxVelocity { get; }

        public TitledProperty<double> MaxAcceleration { get; }

        public bool IsRotaryAxis => Units?.UnitType == UnitDetailType.Angular;

        public AxisDynamicConfig(int index, UnitDetail units, double minLimit, double maxLimit, double maxVelocity,
            double maxAcceleration)
        {
            Index = new TitledProperty<int>("Axis Index", index);
            // Units is the only argument checked for null. The numbers are taken as given, with no
            // check that MinLimit is below MaxLimit or that velocity and acceleration are
            // positive.
            Units = units ?? throw new ArgumentNullException(nameof(units));
            MinLimit = new TitledProperty<double>("Minimum Limit", minLimit);
            MaxLimit = new TitledProperty<double>("Maximum Limit", maxLimit);
            MaxVelocity = new TitledProperty<double>("Maximum Velocity", maxVelocity);
            MaxAcceleration = new TitledProperty<double>("Maximum Acceleration", maxAcceleration);
        }

        /// <summary>
        /// An all-zero config for axis index 0 in the given units.
        /// </summary>
        public static AxisDynamicConfig GetDefaultConfig(UnitDetail units) =>
            new AxisDynamicConfig(0, units, 0d, 0d, 0d, 0d);

        /// <summary>
        /// Every value is multiplied by the conversion to the new units; the same instance is
        /// returned when the units already match.
        /// </summary>
        public AxisDynamicConfig GetInNewUnits(UnitDetail units)
        {
            if (units == null)
            {
                throw new ArgumentNullException(nameof(units));
            }

            if (units == Units)
            {
                return this;
            }

            // One factor scales limits, velocity and acceleration alike, because only the length
            // or angle unit changes while seconds stay. If the factor from inches to millimetres
            // is 25.4, a maximum limit of 2 becomes 50.8 and a velocity of 1 becomes 25.4. The
            // index is kept as it is.
            var factor = Units.GetConversionTo(units);
            return new AxisDynamicConfig(Index.Value, units, MinLimit.Value * factor, MaxLimit.Value * factor,
                MaxVelocity.Value * factor, MaxAcceleration.Value * factor);
        }

        /// <summary>
        /// Converts no values: the unit is replaced by the provider's unit with the same
        /// abbreviation.
        /// </summary>
        public AxisDynamicConfig ResolveConfigUnits(IUnitDetailProvider unitProvider)
        {
            if (unitProvider == null)
            {
                throw new ArgumentNullException(nameof(unitProvider));
            }

            // If the provider finds no unit with this abbreviation and returns null, the
            // constructor throws ArgumentNullException.
            return new AxisDynamicConfig(Index.Value, unitProvider.GetUnitByAbbreviation(Units.Abbreviation),
                MinLimit.Value, MaxLimit.Value, MaxVelocity.Value, MaxAcceleration.Value);
        }

        #region IEquatable

        public bool Equals(AxisDynamicConfig other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Index and Units must match exactly; only the four doubles are compared with the
            // tolerance.
            return Index.Value == other.Index.Value
                && Equals(Units, other.Units)
                && MinLimit.Value.IsEqual(other.MinLimit.Value, AxisDynamicScaledVariance)
                && MaxLimit.Value.IsEqual(other.MaxLimit.Value, AxisDynamicScaledVariance)
                && MaxVelocity.Value.IsEqual(other.MaxVelocity.Value, AxisDynamicScaledVariance)
                && MaxAcceleration.Value.IsEqual(other.MaxAcceleration.Value, AxisDynamicScaledVariance);
        }

        public override bool Equals(object obj) => Equals(obj as AxisDynamicConfig);

        /// <summary>
        /// The hash uses only the index because the doubles compare with a tolerance. Two configs
        /// that are equal within it could hash differently if the doubles took part.
        /// </summary>
        public override int GetHashCode() => Index.Value.GetHashCode();

        /// <summary>
        /// Object.Equals handles null on either side before calling the Equals override, so == and
        /// != never throw on null.
        /// </summary>
        public static bool operator ==(AxisDynamicConfig left, AxisDynamicConfig right) => Object.Equals(left, right);

        public static bool operator !=(AxisDynamicConfig left, AxisDynamicConfig right) => !Object.Equals(left, right);

        #endregion
    }

    /// <summary>
    /// JSON keys come from nameof; the unit is written whole so it can be resolved on load.
    /// </summary>
    public class AxisDynamicConfigJsonConverter : JsonConverter
    {
        /// <summary>
        /// Only the exact type matches; a class derived from AxisDynamicConfig is not claimed by
        /// this converter.
        /// </summary>
        public override bool CanConvert(Type objectType) => objectType == typeof(AxisDynamicConfig);

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // A JSON null gives a null config, not an empty one.
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            var jsonObject = JObject.Load(reader);
            // A missing property falls back to zero, or to an empty UnitDetail for the unit, so a
            // partial object still loads. Since the unit read here is only what the JSON held,
            // ResolveConfigUnits can replace it by abbreviation.
            return new AxisDynamicConfig(
                jsonObject.ReadProperty(nameof(AxisDynamicConfig.Index), default(int)),
                jsonObject.ReadProperty(nameof(AxisDynamicConfig.Units), new UnitDetail()),
                jsonObject.ReadProperty(nameof(AxisDynamicConfig.MinLimit), default(double)),
                jsonObject.ReadProperty(nameof(AxisDynamicConfig.MaxLimit), default(double)),
                jsonObject.ReadProperty(nameof(AxisDynamicConfig.MaxVelocity), default(double)),
                jsonObject.ReadProperty(nameof(AxisDynamicConfig.MaxAcceleration), default(double)));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // A value of any other type, null included, writes nothing at all.
            if (!(value is AxisDynamicConfig config))
            {
                return;
            }

            writer.WriteStartObject();
            writer.WriteProperty(nameof(AxisDynamicConfig.Index), config.Index);
            // Only the unit is written through the serializer, so its own converters and settings
            // apply; the other values are written without it.
            writer.WriteProperty(nameof(AxisDynamicConfig.Units), config.Units, serializer);
            writer.WriteProperty(nameof(AxisDynamicConfig.MinLimit), config.MinLimit);
            writer.WriteProperty(nameof(AxisDynamicConfig.MaxLimit), config.MaxLimit);
            writer.WriteProperty(nameof(AxisDynamicConfig.MaxVelocity), config.MaxVelocity);
            writer.WriteProperty(nameof(AxisDynamicConfig.MaxAcceleration), config.MaxAcceleration);
            writer.WriteEndObject();
        }
    }
}
