/*
 * Holds the older attachment settings as titled properties and serializes them through a custom
 * Json.NET converter. ReadJson builds an instance from a loaded JObject with a fallback value for
 * each property, and WriteJson writes the same eleven property names that ReadJson reads.
 * ResolveConfigUnits returns a copy whose offset units come from a unit provider.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace Solsarel.Cnc.Machine.Attachments
{
    /// <summary>
    /// The older form of an attachment's settings, kept so that saved attachment lists still load:
    /// it carries its own description, offset and Z-axis use, which now live in the machine
    /// configuration and the tool table (see AttachmentParams for the current form).
    /// </summary>
    [JsonConverter(typeof(AttachmentConfigJsonConverter))]
    public class AttachmentConfig
    {
        /// <summary>
        /// Each property pairs a fixed display title, set in the constructor, with its value.
        /// </summary>
        public TitledProperty<int> Index { get; }
        public TitledProperty<string> Description { get; }
        public TitledProperty<UnitizedPosition> Offset { get; }
        public TitledProperty<bool> UsesZAxis { get; }
        public TitledProperty<double> OnDwell { get; }
        public TitledProperty<double> OffDwell { get; }
        public TitledProperty<double> RapidHeight { get; }
        public TitledProperty<double> OperationalHeight { get; }
        public TitledProperty<double> FeedRate { get; }
        public TitledProperty<double> PlungeFeedRate { get; }
        /// <summary>
        /// Defaults to -1 both in the constructor and when ReadJson is given no value for it.
        /// </summary>
        public TitledProperty<double> TimeoutSeconds { get; }

        /// <summary>
        /// Every argument is wrapped as given, with no range checks, and a null description or
        /// offset is stored as null.
        /// </summary>
        public AttachmentConfig(
            int index,
            string description,
            UnitizedPosition offset,
            bool usesZAxis,
            double onDwell,
            double offDwell,
            double rapidHeight,
            double operationalHeight,
            double feed,
            double plungeFeed,
            double timeoutSeconds = -1)
        {
            Index = new TitledProperty<int>("Attachment Number", index);
            Description = new TitledProperty<string>("Description", description);
            Offset = new TitledProperty<UnitizedPosition>("Offset", offset);
            UsesZAxis = new TitledProperty<bool>("Uses Z Axis", usesZAxis);
            OnDwell = new TitledProperty<double>("On Dwell", onDwell);
            OffDwell = new TitledProperty<double>("Off Dwell", offDwell);
            RapidHeight = new TitledProperty<double>("Rapid Height", rapidHeight);
            OperationalHeight = new TitledProperty<double>("Operational Height", operationalHeight);
            FeedRate = new TitledProperty<double>("Feed Rate", feed);
            PlungeFeedRate = new TitledProperty<double>("Plunge Feed Rate", plungeFeed);
            TimeoutSeconds = new TitledProperty<double>("Timeout Seconds", timeoutSeconds);
        }

        /// <summary>
        /// Swaps the offset's unit objects for the provider's matches by abbreviation, as
        /// AttachmentParams.ResolveConfigUnits does; the numbers stay as they are.
        /// </summary>
        public AttachmentConfig ResolveConfigUnits(IUnitDetailProvider unitProvider)
        {
            // The provider is checked before any copying, because every offset unit lookup below
            // goes through it.
            if (unitProvider == null) throw new ArgumentNullException(nameof(unitProvider));

            // Builds a new instance and leaves this one as it is. A null offset stays null instead
            // of being dereferenced, and every other field is copied unchanged.
            return new AttachmentConfig(
                Index.Value,
                Description.Value,
                Offset.Value == null
                    ? null
                    : new UnitizedPosition(
                        unitProvider.GetUnitByAbbreviation(Offset.Value.LinearUnits.Abbreviation),
                        unitProvider.GetUnitByAbbreviation(Offset.Value.AngularUnits.Abbreviation),
                        Offset.Value.Position),
                UsesZAxis.Value,
                OnDwell.Value,
                OffDwell.Value,
                RapidHeight.Value,
                OperationalHeight.Value,
                FeedRate.Value,
                PlungeFeedRate.Value,
                TimeoutSeconds.Value);
        }
    }

    /// <summary>
    /// Reads and writes every field of the older attachment form, the offset included.
    /// </summary>
    public class AttachmentConfigJsonConverter : JsonConverter
    {
        /// <summary>
        /// Matches the exact type only, so a derived type returns false.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AttachmentConfig);
        }

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            // Loading the whole object first lets properties be read by name in any order. Each
            // read names its fallback, for example -1.0 for TimeoutSeconds, which matches the
            // constructor's default.
            JObject jo = JObject.Load(reader);

            // Only Offset is read with the serializer, because it is a nested object rather than a
            // plain value.
            return new AttachmentConfig(
                jo.ReadProperty("Index", 0),
                jo.ReadProperty("Description", string.Empty),
                jo.ReadProperty("Offset", (UnitizedPosition)null, serializer),
                jo.ReadProperty("UsesZAxis", false),
                jo.ReadProperty("OnDwell", 0.0),
                jo.ReadProperty("OffDwell", 0.0),
                jo.ReadProperty("RapidHeight", 0.0),
                jo.ReadProperty("OperationalHeight", 0.0),
                jo.ReadProperty("FeedRate", 0.0),
                jo.ReadProperty("PlungeFeedRate", 0.0),
                jo.ReadProperty("TimeoutSeconds", -1.0));
        }

        public override void WriteJson(JsonWriter writer, object value,
            JsonSerializer serializer)
        {
            // A null writer throws. A value that is not an AttachmentConfig writes nothing at all,
            // not even an empty object.
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            var config = value as AttachmentConfig;
            if (config == null) return;

            // These names must match the ones ReadJson looks up; renaming one on either side stops
            // saved lists from loading that field.
            writer.WriteStartObject();
            writer.WriteProperty("Index", config.Index);
            writer.WriteProperty("Description", config.Description);
            // Offset passes the serializer so its nested object is written with the current
            // serializer settings.
            writer.WriteProperty("Offset", config.Offset, serializer);
            writer.WriteProperty("UsesZAxis", config.UsesZAxis);
            writer.WriteProperty("OnDwell", config.OnDwell);
            writer.WriteProperty("OffDwell", config.OffDwell);
            writer.WriteProperty("RapidHeight", config.RapidHeight);
            writer.WriteProperty("OperationalHeight", config.OperationalHeight);
            writer.WriteProperty("FeedRate", config.FeedRate);
            writer.WriteProperty("PlungeFeedRate", config.PlungeFeedRate);
            writer.WriteProperty("TimeoutSeconds", config.TimeoutSeconds);
            writer.WriteEndObject();
        }
    }
}
