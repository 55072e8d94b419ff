using Solsarel.Cnc.Interp;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ReactiveUI;
using System;

namespace Solsarel.Cnc.Machine.Attachments
{
    /// <summary>
    /// JSON goes through the custom converter below, which leaves out the offset.
    /// </summary>
    [JsonConverter(typeof(AttachmentParamsJsonConverter))]
    public class AttachmentParams : ReactiveObject
    {
        /// <summary>
        /// The controllers never change these values in place. They build a new instance so that
        /// caches see a replacement.
        /// </summary>
        public TitledProperty<int> Index { get; }
        public TitledProperty<string> NameOverride { get; }
        public TitledProperty<UnitizedPosition> Offset { get; }
        public TitledProperty<double> OnDwell { get; }
        public TitledProperty<double> OffDwell { get; }
        public TitledProperty<double> RapidHeight { get; }
        public TitledProperty<double> OperationalHeight { get; }
        public TitledProperty<double> FeedRate { get; }
        public TitledProperty<double> PlungeFeedRate { get; }
        public TitledProperty<double> TimeoutSeconds { get; }

        /// <summary>
        /// The timeout defaults to -1, the same default used by GetDefaultConfig and by ReadJson
        /// when the property is missing.
        /// </summary>
        public AttachmentParams(
            int index,
            string nameOverride,
            UnitizedPosition offset,
            double onDwell,
            double offDwell,
            double rapidHeight,
            double operationalHeight,
            double feed,
            double plungeFeed,
            double timeoutSeconds = -1
        )
        {
            Index = new TitledProperty<int>("Attachment Number", index);
            NameOverride = new TitledProperty<string>("Name Override", nameOverride);
            Offset = new TitledProperty<UnitizedPosition>("Offset", offset);
            OnDwell = new TitledProperty<double>("On Dwell", onDwell);
            OffDwell = new TitledProperty<double>("Off Dwell", offDwell);
            RapidHeight = new TitledProperty<double>("Rapid Height", rapidHeight);
            OperationalHeight = new TitledProperty<double>("Operational Height", operationalHeight);
            FeedRate = new TitledProperty<double>("Feed Rate", feed);
            PlungeFeedRate = new TitledProperty<double>("Plunge Feed Rate", plungeFeed);
            TimeoutSeconds = new TitledProperty<double>("Timeout Seconds", timeoutSeconds);
        }

        /// <summary>
        /// Index 1, a zero offset in the given units, all other values zero and timeout -1.
        /// </summary>
        public static AttachmentParams GetDefaultConfig(UnitDetail linear, UnitDetail angular)
        {
            return new AttachmentParams(
                1, string.Empty, new UnitizedPosition(linear, angular, new Position()),
                0, 0, 0, 0, 0, 0, -1
            );
        }

        // the Offset values "should" match the INI file offset units, which are required to match
        // machine units; HAL uses machine units exclusively and these are all specifically HAL
        // values; there's a possibility that 1.0 is a valid machine unit that doesn't appear in
        // UnitProvider -- if that happens, that's a bug
        public AttachmentParams ResolveConfigUnits(IUnitDetailProvider unitProvider)
        {
            // Only the unit objects are swapped for the provider's matches by abbreviation. The
            // position, heights and feeds keep their numbers unchanged.
            if (unitProvider == null) throw new ArgumentNullException(nameof(unitProvider));

            return new AttachmentParams(
                Index.Value,
                NameOverride.Value,
                Offset.Value == null
                    ? null
                    : new UnitizedPosition(
                        unitProvider.GetUnitByAbbreviation(Offset.Value.LinearUnits.Abbreviation),
                        unitProvider.GetUnitByAbbreviation(Offset.Value.AngularUnits.Abbreviation),
                        Offset.Value.Position
                    ),
                OnDwell.Value,
                OffDwell.Value,
                RapidHeight.Value,
                OperationalHeight.Value,
                FeedRate.Value,
                PlungeFeedRate.Value,
                TimeoutSeconds.Value
            );
        }
        /// <summary>
        /// Returns this instance when there is no offset or the linear units already match. In that
        /// case a change of angular units alone has no effect.
        /// </summary>
        public AttachmentParams GetInNewUnits(UnitDetail linearUnits, UnitDetail angularUnits)
        {
            if ((Offset.Value == null)
                || (linearUnits == Offset.Value.LinearUnits))
            {
                return this;
            }

            // only RapidHeight, etc. are in machine units (linear)
            var factor = Offset.Value.LinearUnits.GetConversionTo(linearUnits);

            // Dwells and timeout are not scaled. For example, with a factor of 25.4, a feed of 2
            // becomes 50.8.
            return new AttachmentParams(
                Index.Value,
                NameOverride.Value,
                Offset.Value.GetInNewUnits(linearUnits, angularUnits),
                OnDwell.Value,
                OffDwell.Value,
                factor * RapidHeight.Value,
                factor * OperationalHeight.Value,
                factor * FeedRate.Value,
                factor * PlungeFeedRate.Value,
                TimeoutSeconds.Value
            );
        }
    }


    /// <summary>
    /// Reads every field but writes all except the offset, so a saved-and-reloaded attachment comes
    /// back with a null offset.
    /// </summary>
    public class AttachmentParamsJsonConverter : JsonConverter
    {

        // must be the same "type" as the "object" parameter on "write;
        // the serializer will check if the type is convertible before
        // trying to do anything w/ it; it does NOT check that the parameter
        // passed to "write" returns true here, which is arguably a bit of
        // an API design oversight
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AttachmentParams);
        }

        // request a decode from JSON to an object, and optionally return
        // the decoded object -- replacing the specified optional parameter
        // "existingValue"
        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            JObject jo = JObject.Load(reader);

            // A missing property falls back to its default: index 0, an empty name, no offset, 0
            // for the numbers and -1 for the timeout.
            int index = jo.ReadProperty("Index", 0);
            string name = jo.ReadProperty("NameOverride", string.Empty);
            // This is null for anything written by WriteJson. AttachmentController then stores the
            // entry unconverted and takes the offset from the tool table.
            UnitizedPosition offset = jo.ReadProperty("Offset", (UnitizedPosition)null);
            double onDwell = jo.ReadProperty("OnDwell", 0.0);
            double offDwell = jo.ReadProperty("OffDwell", 0.0);
            double height = jo.ReadProperty("RapidHeight", 0.0);
            double opHeight = jo.ReadProperty("OperationalHeight", 0.0);
            double feed = jo.ReadProperty("FeedRate", 0.0);
            double plungeFeed = jo.ReadProperty("PlungeFeedRate", 0.0);
            double timeoutSeconds = jo.ReadProperty("TimeoutSeconds", -1.0);

            return new AttachmentParams(
                index, name, offset, onDwell, offDwell,
                height, opHeight, feed, plungeFeed, timeoutSeconds
            );
        }

        // request an encoding of an existing object to JSON (write to 'writer')
        // called when the code calls 'JsonConvert.SerializeObject'; note that as
        // its only used by that call, it doesn't need to have a return value
        public override void WriteJson(JsonWriter writer, object value,
            JsonSerializer serializer)
        {
            if (writer == null) throw new ArgumentNullException(nameof(writer));

            var config = value as AttachmentParams;
            // A value of any other type writes nothing, not even a JSON null.
            if (config == null) return;

            writer.WriteStartObject();
            writer.WriteProperty("Index", config.Index);
            writer.WriteProperty("NameOverride", config.NameOverride);
            // NOTE: Offset is not needed here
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
