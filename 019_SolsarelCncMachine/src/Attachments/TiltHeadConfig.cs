/*
 * Holds the geometry of a tilt head attachment as titled properties for display: joint offsets,
 * twist angle, tool position and a default W cut position. It also converts that geometry between
 * unit systems. GetDefaultConfig builds factory values written in inches, ResolveConfigUnits
 * rebinds stored units to a provider's instances, and GetInNewUnits rescales every length and
 * angle. None of them changes the current instance. The JSON converter writes and reads the same
 * properties by name and rebuilds the object through its constructor.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Attachments
{
    /// <summary>
    /// Serialization goes through the converter below, because the properties have no setters and
    /// only the constructor can fill them.
    /// </summary>
    [JsonConverter(typeof(TiltHeadConfigConfigJsonConverter))]
    public class TiltHeadConfig : ReactiveObject
    {
        public TitledProperty<int> Index { get; }

        public TitledProperty<string> Description { get; }

        public TitledProperty<int> ToolIndex { get; }

        /// <summary>
        /// Carries its own linear and angular units; the conversion code here and in the controller
        /// treats its linear unit as the unit of the scalar lengths too.
        /// </summary>
        public TitledProperty<UnitizedPosition> Joint1Offset { get; }

        public TitledProperty<double> Joint2SOffset { get; }

        public TitledProperty<double> Joint2AOffset { get; }

        public TitledProperty<double> Joint2Alpha { get; }

        public TitledProperty<double> WPlasmaCutPosition { get; }

        public TitledProperty<UnitizedPosition> ToolPosition { get; }

        /// <summary>
        /// Parameter order differs from property order: the three Joint2 scalars come before
        /// Joint1Offset and ToolPosition, and WPlasmaCutPosition is last, so positional callers
        /// must follow this order.
        /// </summary>
        public TiltHeadConfig(
            int index,
            string description,
            int toolIndex,
            double joint2SOffset,
            double joint2AOffset,
            double joint2Alpha,
            UnitizedPosition joint1Offset,
            UnitizedPosition toolPosition,
            double wPlasmaCutPosition)
        {
            Index = new TitledProperty<int>("Attachment Number", index);
            Description = new TitledProperty<string>("Description", description);
            ToolIndex = new TitledProperty<int>("Tool Number", toolIndex);
            Joint1Offset = new TitledProperty<UnitizedPosition>("Joint 1 Offset", joint1Offset);
            Joint2SOffset = new TitledProperty<double>("Joint 2 Offset (S)", joint2SOffset);
            Joint2AOffset = new TitledProperty<double>("Joint 2 Link Offset (A12)", joint2AOffset);
            Joint2Alpha = new TitledProperty<double>("Joint 2 Twist Angle (Alpha)", joint2Alpha);
            ToolPosition = new TitledProperty<UnitizedPosition>("Tool Position", toolPosition);
            WPlasmaCutPosition = new TitledProperty<double>("W Default Cut Position", wPlasmaCutPosition);
        }

        /// <summary>
        /// Factory values are written in inches and degrees and multiplied by the conversion to the
        /// requested units, so with linear set to inches the numbers stay as written. Joint1Offset
        /// starts as a default Position; ToolPosition's first three components hold the inch values
        /// and the rest are zero.
        /// </summary>
        public static TiltHeadConfig GetDefaultConfig(UnitDetail linear, UnitDetail angular)
        {
            var fixedUnitProvider = new DefaultUnitDetailProvider();
            var inchesConversion = fixedUnitProvider.GetUnitByAbbreviation("in").GetConversionTo(linear);
            var joint1Offset = new UnitizedPosition(linear, angular, default(Position));
            return new TiltHeadConfig(
                1,
                "Tilt Head",
                42,
                -1.597 * inchesConversion,
                4.856 * inchesConversion,
                90d * fixedUnitProvider.GetUnitByAbbreviation("deg").GetConversionTo(angular),
                joint1Offset,
                new UnitizedPosition(linear, angular, new Position(1.597 * inchesConversion, -0.015 * inchesConversion, -7.058 * inchesConversion, 0, 0, 0, 0, 0, 0)),
                -3d * inchesConversion);
        }

        /// <summary>
        /// No numbers are converted here: each position's unit objects are replaced by the
        /// provider's units looked up by abbreviation, and every scalar is copied as is.
        /// </summary>
        public TiltHeadConfig ResolveConfigUnits(IUnitDetailProvider unitProvider)
        {
            if (unitProvider == null)
            {
                throw new ArgumentNullException(nameof(unitProvider));
            }
            return new TiltHeadConfig(
                Index.Value,
                Description.Value, 
                ToolIndex.Value,
                Joint2SOffset.Value,
                Joint2AOffset.Value,
                Joint2Alpha.Value,
                new UnitizedPosition(unitProvider.GetUnitByAbbreviation(Joint1Offset.Value.LinearUnits.Abbreviation), unitProvider.GetUnitByAbbreviation(Joint1Offset.Value.AngularUnits.Abbreviation), Joint1Offset.Value.Position),
                new UnitizedPosition(unitProvider.GetUnitByAbbreviation(ToolPosition.Value.LinearUnits.Abbreviation), unitProvider.GetUnitByAbbreviation(ToolPosition.Value.AngularUnits.Abbreviation), ToolPosition.Value.Position),
                WPlasmaCutPosition.Value);
        }

        /// <summary>
        /// Returns the same instance when the target linear unit equals Joint1Offset's, even if the
        /// angular unit differs. Otherwise S, A and W scale by the linear factor, Alpha by the
        /// angular factor, and both positions convert themselves; for example S = -1.597 in inches
        /// becomes -1.597 times the inch-to-target factor.
        /// </summary>
        public TiltHeadConfig GetInNewUnits(UnitDetail linearUnits, UnitDetail angularUnits)
        {
            if (linearUnits == Joint1Offset.Value.LinearUnits)
            {
                return this;
            }
            double linearMultiplier = Joint1Offset.Value.LinearUnits.GetConversionTo( linearUnits);
            double angularMultiplier = Joint1Offset.Value.AngularUnits.GetConversionTo(angularUnits);
            return new TiltHeadConfig(
                Index.Value,
                Description.Value,
                ToolIndex.Value, 
                linearMultiplier * Joint2SOffset.Value,
                linearMultiplier * Joint2AOffset.Value,
                angularMultiplier * Joint2Alpha.Value,
                Joint1Offset.Value.GetInNewUnits(linearUnits, angularUnits),
                ToolPosition.Value.GetInNewUnits(linearUnits, angularUnits),
                linearMultiplier * WPlasmaCutPosition.Value);
        }
    }
    
    /// <summary>
    /// Writes TiltHeadConfig as a flat JSON object keyed by property names and reads it back
    /// through the constructor.
    /// </summary>
    public class TiltHeadConfigConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(TiltHeadConfig);
        }

        /// <summary>
        /// Each value is looked up under its property's nameof key with a type default supplied
        /// alongside, and passed in constructor order, so the read order need not match the order
        /// WriteJson emits.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jsonObject = JObject.Load(reader);
            return new TiltHeadConfig(
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.Index), default(int)),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.Description), string.Empty),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.ToolIndex), default(int)),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.Joint2SOffset), default(double)),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.Joint2AOffset), default(double)),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.Joint2Alpha), default(double)),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.Joint1Offset), default(UnitizedPosition)),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.ToolPosition), default(UnitizedPosition)),
                JsonHelpers.ReadProperty(jsonObject, nameof(TiltHeadConfig.WPlasmaCutPosition), default(double)));
        }

        /// <summary>
        /// A null writer throws, while a value that is not a TiltHeadConfig writes nothing at all.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            if (!(value is TiltHeadConfig attachmentConfig))
            {
                return;
            }

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.Index), attachmentConfig.Index);
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.Description), attachmentConfig.Description);
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.ToolIndex), attachmentConfig.ToolIndex);
            // The two positions are written with the serializer so their own converters can apply;
            // scalars and the description use the plain overload.
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.Joint1Offset), attachmentConfig.Joint1Offset, serializer);
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.Joint2SOffset), attachmentConfig.Joint2SOffset);
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.Joint2AOffset), attachmentConfig.Joint2AOffset);
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.Joint2Alpha), attachmentConfig.Joint2Alpha);
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.WPlasmaCutPosition), attachmentConfig.WPlasmaCutPosition);
            JsonHelpers.WriteProperty(writer, nameof(TiltHeadConfig.ToolPosition), attachmentConfig.ToolPosition, serializer);
            writer.WriteEndObject();
        }
    }
}
