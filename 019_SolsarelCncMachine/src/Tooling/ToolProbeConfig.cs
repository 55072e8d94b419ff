/*
 * Holds the tool setter probe settings as read-only titled values; unit changes produce a new
 * instance rather than editing this one. GetDefaultConfig and ResolveConfigUnits build new
 * instances, GetInNewUnits converts the position and scales the feeds, and Equals compares field
 * by field with a tolerance on doubles. ToolProbeConfigJsonConverter, attached by attribute,
 * writes the five values under fixed keys and reads them back with defaults for any missing key.
 */
namespace Solsarel.Cnc.Machine.Tooling
{
    using System;
    using Solsarel.Core;
    using Solsarel.Core.Gui;
    using Solsarel.Core.Units;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// Configuration of solid tool measurement probe.
    /// </summary>
    [JsonConverter(typeof(ToolProbeConfigJsonConverter))]
    public class ToolProbeConfig : IEquatable<ToolProbeConfig>
    {
        /// <summary>
        /// The scaled variance used for height compares.
        /// </summary>
        private static readonly double SCALED_VARIANCE = Math.Pow(10, 6);

        /// <summary>
        /// Each value carries the display title set in the constructor; the position includes its
        /// own linear and angular units.
        /// </summary>
        public TitledProperty<UnitizedPosition> Position { get; }

        public TitledProperty<double> HighFeed { get; }

        public TitledProperty<double> LowFeed { get; }

        public TitledProperty<double> RetryDwellTimeSeconds { get; }

        public TitledProperty<ToolProbeShiftDirection> ShiftDirection { get; }

        public ToolProbeConfig(
            UnitizedPosition position,
            double highfeed,
            double lowfeed,
            double retryDwellTimeSeconds,
            ToolProbeShiftDirection shiftDirection)
        {
            this.Position = new TitledProperty<UnitizedPosition>("Position", position);
            this.HighFeed = new TitledProperty<double>("Search Feed Rate", highfeed);
            this.LowFeed = new TitledProperty<double>("Latch Feed Rate", lowfeed);
            this.RetryDwellTimeSeconds = new TitledProperty<double>("Retry Dwell Time", retryDwellTimeSeconds);
            this.ShiftDirection = new TitledProperty<ToolProbeShiftDirection>("Radius Measure Direction", shiftDirection);
        }

        /// <summary>
        /// Zero position in the given units, search feed 115, latch feed 15, 0.25 second retry
        /// dwell and PositiveX shift.
        /// </summary>
        public static ToolProbeConfig GetDefaultConfig(UnitDetail linear, UnitDetail angular)
        {
            return new ToolProbeConfig(
                new UnitizedPosition(linear, angular, default(Solsarel.Core.Numeric.Position)),
                115,
                15,
                0.25,
                ToolProbeShiftDirection.PositiveX);
        }

        /// <summary>
        /// Swaps the stored unit objects for the provider's instances with the same abbreviations
        /// and copies the numbers unchanged. A null provider throws.
        /// </summary>
        public ToolProbeConfig ResolveConfigUnits(IUnitDetailProvider unitProvider)
        {
            if (unitProvider == null)
            {
                throw new ArgumentNullException(nameof(unitProvider));
            }

            return new ToolProbeConfig(
                new UnitizedPosition(
                    unitProvider.GetUnitByAbbreviation(this.Position.Value.LinearUnits.Abbreviation),
                    unitProvider.GetUnitByAbbreviation(this.Position.Value.AngularUnits.Abbreviation),
                    this.Position.Value.Position),
                this.HighFeed.Value,
                this.LowFeed.Value,
                this.RetryDwellTimeSeconds.Value,
                this.ShiftDirection.Value);
        }

        public ToolProbeConfig GetInNewUnits(UnitDetail linearUnit, UnitDetail angularUnit)
        {
            // Feeds scale by the linear factor alone. A factor of 0.5 turns a 115 search feed into
            // 57.5 and a 15 latch feed into 7.5, while dwell time and shift direction are copied
            // as they are.
            var linearFactor = this.Position.Value.LinearUnits.GetConversionTo(linearUnit);

            return new ToolProbeConfig(
                this.Position.Value.GetInNewUnits(linearUnit, angularUnit),
                this.HighFeed.Value * linearFactor,
                this.LowFeed.Value * linearFactor,
                this.RetryDwellTimeSeconds.Value,
                this.ShiftDirection.Value);
        }

        /// <summary>
        /// Null is never equal and the same instance always is. Otherwise the position must match
        /// by ValueEquals, the three doubles must fall within the SCALED_VARIANCE tolerance, and
        /// the shift direction must match exactly.
        /// </summary>
        public bool Equals(ToolProbeConfig other)
        {
            if (other == null)
            {
                return false;
            }
            else if (object.ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Position.Value.ValueEquals(other.Position.Value) &&
                this.HighFeed.Value.IsEqual(other.HighFeed.Value, SCALED_VARIANCE) &&
                this.LowFeed.Value.IsEqual(other.LowFeed.Value, SCALED_VARIANCE) &&
                this.RetryDwellTimeSeconds.Value.IsEqual(other.RetryDwellTimeSeconds.Value, SCALED_VARIANCE) &&
                this.ShiftDirection.Value == other.ShiftDirection.Value;
        }

        /// <summary>
        /// Any object that is not a ToolProbeConfig, including null, becomes null through the
        /// as-cast and compares unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ToolProbeConfig);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }

    public class ToolProbeConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ToolProbeConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Missing keys fall back: Position to null, both feeds and the dwell to -1, and
            // ShiftDirection to 1, which is cast to the enum like any stored integer.
            var jo = JObject.Load(reader);
            var position = JsonHelpers.ReadProperty<UnitizedPosition>(jo, "Position", null);
            var highFeed = JsonHelpers.ReadProperty<double>(jo, "HighFeed", -1);
            var lowFeed = JsonHelpers.ReadProperty<double>(jo, "LowFeed", -1);
            var retryTime = JsonHelpers.ReadProperty<double>(jo, "RetryDwellTimeSeconds", -1);
            var shiftDirection = JsonHelpers.ReadProperty<int>(jo, "ShiftDirection", 1);
            return new ToolProbeConfig(position, highFeed, lowFeed, retryTime, (ToolProbeShiftDirection)shiftDirection);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // A null value or any other type writes nothing, not even an empty object; a null
            // writer throws before that check.
            var config = value as ToolProbeConfig;
            if (config == null)
            {
                return;
            }

            writer.WriteStartObject();
            // Only Position is written with the serializer so that its own conversion applies; the
            // key names match those ReadJson looks up.
            JsonHelpers.WriteProperty(writer, "Position", config.Position, serializer);
            JsonHelpers.WriteProperty(writer, "HighFeed", config.HighFeed);
            JsonHelpers.WriteProperty(writer, "LowFeed", config.LowFeed);
            JsonHelpers.WriteProperty(writer, "RetryDwellTimeSeconds", config.RetryDwellTimeSeconds);
            JsonHelpers.WriteProperty(writer, "ShiftDirection", config.ShiftDirection);
            writer.WriteEndObject();
        }
    }
}
