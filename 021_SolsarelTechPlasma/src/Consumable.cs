/*
 * Defines an immutable plasma consumable part (name, manufacturer, part type and part number on
 * top of the base Id and Revision) and the Newtonsoft.Json converter that serializes it. The
 * entity supplies the hooks of PlasmaTechEntityBase: two ways to copy under a new Id, a name-based
 * CouldCollide check, a lenient IsUniqueMatch used for duplicate detection, and a strict Equals.
 * The converter writes all six fields with strings trimmed and reads them back, returning null for
 * any object whose Id is not positive.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Unique;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// The attribute makes Newtonsoft.Json send every serialization of Consumable through
    /// ConsumableJsonConverter, including the ToObject&lt;Consumable&gt; calls made by the group
    /// converter.
    /// </summary>
    [JsonConverter(typeof(ConsumableJsonConverter))]
    public class Consumable : PlasmaTechEntityBase<Consumable>
    {
        public string Name { get; }
        public string Manufacturer { get; }
        public string PartType { get; }
        public string PartNumber { get; }

        /// <summary>Constructor</summary>
        public Consumable(int id, int revision, string name, string manufacturer, string partType, string partNumber)
            : base(id, revision)
        {
            // Set properties and class data
            this.Name = name;
            this.Manufacturer = manufacturer;
            this.PartType = partType;
            this.PartNumber = partNumber;
        }

        /// <summary>Constructor</summary>
        public Consumable(Consumable other)
            : this(other.Id, other.Revision, other.Name, other.Manufacturer, other.PartType, other.PartNumber)
        {
        }

        /// <summary>Constructor</summary>
        public Consumable()
            : base(-1, 0)
        {
            // Only Name is set here, so Manufacturer, PartType and PartNumber stay null. The Id of
            // -1 means ConsumableJsonConverter.ReadJson turns this object's JSON back into null.
            this.Name = "New Consumable";
        }

        /// <summary>Gets a unique copy of this item with a new ID</summary>
        public override Consumable GetUniqueCopy(int id, int index)
        {
            // The unique copy gets an indexed name from CreateOrUpdateStringWithIndex and an empty
            // PartNumber, so under IsUniqueMatch it cannot match its source through the
            // manufacturer and part-number clause.
            return new Consumable(id, this.Revision, this.Name.CreateOrUpdateStringWithIndex(index), this.Manufacturer, this.PartType, string.Empty);
        }

        /// <summary>Returns a copy of this item with a new ID</summary>
        public override Consumable GetCopyWithNewId(int id)
        {
            return new Consumable(id, this.Revision, this.Name, this.Manufacturer, this.PartType, this.PartNumber);
        }

        public override bool CouldCollide(Consumable other)
        {
            return this.Name.EitherContainsLowerInvariant(other.Name);
        }

        /// <summary>Determines whether this consumable collides with a preexisting consumable.</summary>
        /// <returns>True if this consumable creates a duplicate among the sea of all consumables.</returns>
        /// <remarks>The comparison is more lenient than the default Equals(This) method.</remarks>
        public override bool IsUniqueMatch(Consumable other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // && binds tighter than ||, so the last clause is one conjunction: same manufacturer
            // and two non-blank, equal part numbers. Example: Ids 3 and 7, different names, same
            // manufacturer and both part numbers empty gives false, because blank part numbers
            // never count. Revision and PartType are ignored here but checked by Equals.
            return this.Id == other.Id || // ids match
                this.Name.CompareLowerNoWhitespace(other.Name) || // names match
                this.Manufacturer.CompareLowerNoWhitespace(other.Manufacturer) && !string.IsNullOrWhiteSpace(this.PartNumber) && !string.IsNullOrWhiteSpace(other.PartNumber) && this.PartNumber.CompareLowerNoWhitespace(other.PartNumber); // manu, upn match
        }

        public override bool Equals(Consumable other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Strict equality requires all six fields to agree, with strings compared through
            // CompareLowerNoWhitespace rather than exact string equality.
            return this.Id == other.Id &&
                this.Revision == other.Revision &&
                this.Name.CompareLowerNoWhitespace(other.Name) &&
                this.Manufacturer.CompareLowerNoWhitespace(other.Manufacturer) &&
                this.PartNumber.CompareLowerNoWhitespace(other.PartNumber) &&
                this.PartType.CompareLowerNoWhitespace(other.PartType);
        }
    }

    public class ConsumableJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Consumable);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject j = JObject.Load(reader);

            // A missing Id reads as 0, and any Id of 0 or below yields null instead of a
            // Consumable, so callers must handle a null result.
            var id = JsonHelpers.ReadProperty(j, "Id", 0);
            if (id <= 0)
            {
                return null;
            }

            var rev = JsonHelpers.ReadProperty(j, "Revision", 0);
            // Absent string properties default to empty strings, not null.
            var name = JsonHelpers.ReadProperty(j, "Name", string.Empty);
            var manufacturer = JsonHelpers.ReadProperty(j, "Manufacturer", string.Empty);
            var type = JsonHelpers.ReadProperty(j, "PartType", string.Empty);
            var partNumber = JsonHelpers.ReadProperty(j, "PartNumber", string.Empty);

            return new Consumable(id, rev, name, manufacturer, type, partNumber);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            Consumable consumable = value as Consumable;
            if (consumable is null)
            {
                return;
            }

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, "Id", consumable.Id);
            JsonHelpers.WriteProperty(writer, "Revision", consumable.Revision);
            // Strings are trimmed on write, and a null property passes through as null via the ?.
            // operator.
            JsonHelpers.WriteProperty(writer, "Name", consumable.Name?.Trim());
            JsonHelpers.WriteProperty(writer, "Manufacturer", consumable.Manufacturer?.Trim());
            JsonHelpers.WriteProperty(writer, "PartType", consumable.PartType?.Trim());
            JsonHelpers.WriteProperty(writer, "PartNumber", consumable.PartNumber?.Trim());
            writer.WriteEndObject();
        }
    }
}
