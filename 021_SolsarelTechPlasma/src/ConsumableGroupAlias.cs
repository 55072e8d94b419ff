/*
 * Defines a named, UUID-tagged alias that points at a ConsumableGroup and records a finalized
 * flag, a pierce count and a cut time in milliseconds, together with its Newtonsoft.Json
 * converter. GetUniqueCopy and GetCopyWithNewId give each copy a freshly generated Uuid, while the
 * copy constructor keeps the Uuid. All three share the same AliasedGroup instance rather than
 * copying it. Collision and duplicate checks need both Id and Uuid to match. The converter stores
 * the aliased group only as its Id and Name, so reading back yields a group without members.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Unique;

namespace Solsarel.Tech.Plasma
{
    [JsonConverter(typeof(ConsumableGroupAliasJsonConverter))]
    public class ConsumableGroupAlias : PlasmaTechEntityBase<ConsumableGroupAlias>
    {
        public string Name { get; }
        public string Uuid { get; }
        public bool Finalized { get; }
        public int PierceCount { get; }
        public long CutTimeMs { get; }
        /// <summary>
        /// Holds a reference only, so copies of the alias point to the same ConsumableGroup object.
        /// </summary>
        public ConsumableGroup AliasedGroup { get; }

        /// <summary>Constructor</summary>
        public ConsumableGroupAlias(int id, int revision, string name, string uuid, bool finalized, int pierceCount, long cutTimeMs, ConsumableGroup aliasedGroup)
            : base(id, revision)
        {
            // Set properties and class data
            this.Name = name;
            this.Uuid = uuid;
            this.PierceCount = pierceCount;
            this.CutTimeMs = cutTimeMs;
            this.AliasedGroup = aliasedGroup;
            this.Finalized = finalized;
        }

        /// <summary>Constructor</summary>
        public ConsumableGroupAlias(ConsumableGroupAlias other)
            : this(other.Id, other.Revision, other.Name, other.Uuid, other.Finalized, other.PierceCount, other.CutTimeMs, other.AliasedGroup)
        {
        }

        /// <summary>Constructor</summary>
        public ConsumableGroupAlias()
            : base(-1, 0)
        {
            this.Name = "New Consumable Group Alias";
            // The default alias gets a random Uuid but no AliasedGroup, and its Id of -1 makes the
            // converter read its JSON back as null.
            this.Uuid = Guid.NewGuid().ToString();
        }

        /// <summary>Gets a copy of this item with a new Uuid and ID</summary>
        public override ConsumableGroupAlias GetUniqueCopy(int id, int index)
        {
            return new ConsumableGroupAlias(id, this.Revision, Name.CreateOrUpdateStringWithIndex(index), Guid.NewGuid().ToString(), this.Finalized, this.PierceCount, this.CutTimeMs, this.AliasedGroup);
        }

        /// <summary>Returns a copy of this item with a new ID</summary>
        public override ConsumableGroupAlias GetCopyWithNewId(int id)
        {
            // Besides the new Id, a new Uuid is generated, so IsUniqueMatch does not match the
            // copy to its source even when the given Id equals the source's.
            return new ConsumableGroupAlias(id, this.Revision, this.Name, Guid.NewGuid().ToString(), this.Finalized, this.PierceCount, this.CutTimeMs, this.AliasedGroup);
        }

        public override bool CouldCollide(ConsumableGroupAlias other)
        {
            // Unlike Consumable and ConsumableGroup, the collision check is not name-based: both
            // Id and Uuid must match.
            return other.Id == Id && other.Uuid.CompareLowerNoWhitespace(Uuid);
        }

        /// <summary>Determines whether this alias collides with a preexisting alias.</summary>
        /// <returns>True if this alias creates a duplicate among the sea of all aliases.</returns>
        /// <remarks>The comparison is more lenient than the default Equals(This) method.</remarks>
        public override bool IsUniqueMatch(ConsumableGroupAlias other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Both must match, so two aliases that share an Id but have different Uuids are not
            // duplicates.
            return this.Id == other.Id && this.Uuid.CompareLowerNoWhitespace(other.Uuid);
        }

        public override bool Equals(ConsumableGroupAlias other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Every field takes part, with Name and Uuid compared through
            // CompareLowerNoWhitespace.
            return this.Id == other.Id &&
                this.Uuid.CompareLowerNoWhitespace(other.Uuid) &&
                this.Revision == other.Revision &&
                this.Name.CompareLowerNoWhitespace(other.Name) &&
                this.Finalized == other.Finalized &&
                this.PierceCount == other.PierceCount &&
                this.CutTimeMs == other.CutTimeMs &&
                this.AliasedGroup == other.AliasedGroup;
        }
    }

    public class ConsumableGroupAliasJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ConsumableGroupAlias);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            JObject j = JObject.Load(reader);

            var id = JsonHelpers.ReadProperty(j, "Id", 0);
            if (id <= 0)
            {
                return null;
            }

            var rev = JsonHelpers.ReadProperty(j, "Revision", 0);
            var name = JsonHelpers.ReadProperty(j, "Name", string.Empty);
            var uuid = JsonHelpers.ReadProperty(j, "Uuid", string.Empty);

            // When absent, Finalized defaults to false and PierceCount to 0; CutTimeMs is read
            // with an int default of 0.
            var finalized = JsonHelpers.ReadProperty(j, "Finalized", false);

            var pierces = JsonHelpers.ReadProperty(j, "PierceCount", 0);
            var cutTime = JsonHelpers.ReadProperty(j, "CutTimeMs", 0);

            ConsumableGroup aliasedGroup = null;
            if (j.TryGetValue("AliasedGroup", out JToken tok))
            {
                // The nested object goes through ConsumableGroupJsonConverter, which yields null
                // for an Id of 0 or below. It has no GroupMembers or Revision keys, so the group
                // comes back empty with Revision 0.
                aliasedGroup = tok.ToObject<ConsumableGroup>();
            }

            // An alias without a readable group is rejected as a whole and returned as null, like
            // an alias with a non-positive Id.
            if (aliasedGroup == null)
            {
                return null;
            }

            return new ConsumableGroupAlias(id, rev, name, uuid, finalized, pierces, cutTime, aliasedGroup);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var conGrpAlias = value as ConsumableGroupAlias;
            if (value == null)
            {
                return;
            }

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, "Id", conGrpAlias.Id);
            JsonHelpers.WriteProperty(writer, "Revision", conGrpAlias.Revision);
            JsonHelpers.WriteProperty(writer, "Name", conGrpAlias.Name?.Trim());
            JsonHelpers.WriteProperty(writer, "Uuid", conGrpAlias.Uuid?.Trim());
            JsonHelpers.WriteProperty(writer, "Finalized", conGrpAlias.Finalized);
            
            JsonHelpers.WriteProperty(writer, "PierceCount", conGrpAlias.PierceCount);
            JsonHelpers.WriteProperty(writer, "CutTimeMs", conGrpAlias.CutTimeMs);

            if (conGrpAlias.AliasedGroup != null)
            {
                // Only the group's Id and Name are written here, not its Revision or members, and
                // ReadJson relies on that Id being positive.
                writer.WritePropertyName("AliasedGroup");
                writer.WriteStartObject();
                JsonHelpers.WriteProperty(writer, "Id", conGrpAlias.AliasedGroup.Id);
                JsonHelpers.WriteProperty(writer, "Name", conGrpAlias.AliasedGroup.Name);
                writer.WriteEndObject();
            }

            writer.WriteEndObject();
        }
    }
}
