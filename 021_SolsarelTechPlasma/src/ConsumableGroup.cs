/*
 * Defines a named group of Consumable entities held in an IUniqueEntityRepository, plus its
 * Newtonsoft.Json converter. The copy constructor and both copy methods build a fresh
 * InMemoryUniqueEntityRepository and add the source's members into it, so a copy's repository is a
 * separate object. IsUniqueMatch looks only at Id or Name, while Equals also compares Revision and
 * the member sets through GroupMembersEqual. In JSON a group stores only its members' Ids, and
 * ReadJson rebuilds each member as a placeholder Consumable carrying that Id.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using System.Linq;
using Solsarel.Core.Unique;

namespace Solsarel.Tech.Plasma
{
    [JsonConverter(typeof(ConsumableGroupJsonConverter))]
    public class ConsumableGroup : PlasmaTechEntityBase<ConsumableGroup>
    {
        public string Name { get; }
        public IUniqueEntityRepository<Consumable> GroupMembers { get; }

        /// <summary>Constructor</summary>
        public ConsumableGroup(int id, int revision, string name, IUniqueEntityRepository<Consumable> groupMembers)
            : base(id, revision)
        {
            // Set properties and class data
            this.Name = name;
            this.GroupMembers = groupMembers;
        }

        /// <summary>Copy Constructor</summary>
        public ConsumableGroup(ConsumableGroup other)
            : this(other.Id, other.Revision, other.Name, new InMemoryUniqueEntityRepository<Consumable>())
        {
            // Make a copy of the group members
            if (other.GroupMembers != null && other.GroupMembers.Count > 0)
            {
                // The delegated constructor already installed an empty repository, so members are
                // only added here. A null or empty source leaves the copy with an empty, non-null
                // repository.
                foreach(Consumable consumable in other.GroupMembers.Entities.Items)
                {
                    this.GroupMembers.AddOrUpdate(consumable);
                }
            }
        }

        /// <summary>Constructor</summary>
        public ConsumableGroup()
            : base(-1, 0)
        {
            // GroupMembers stays null on a group built this way, and the Id of -1 means its JSON
            // reads back as null.
            this.Name = "New Consumable Group";
        }

        /// <summary>Gets a unique copy of this item with a new ID</summary>
        public override ConsumableGroup GetUniqueCopy(int id, int index)
        {
            // Make a copy of the group members
            InMemoryUniqueEntityRepository<Consumable> fuckyoucsharpthatifmagain = new InMemoryUniqueEntityRepository<Consumable>();
            // Members go into a new repository, so the unique copy does not share its member list
            // with this group. Member Ids are kept unchanged.
            if (this.GroupMembers != null && this.GroupMembers.Count > 0)
            {
                foreach (Consumable consumable in this.GroupMembers.Entities.Items)
                {
                    fuckyoucsharpthatifmagain.AddOrUpdate(consumable);
                }
            }

            // Only the name gets the index; Revision and the copied members carry over unchanged.
            return new ConsumableGroup(id, this.Revision, this.Name.CreateOrUpdateStringWithIndex(index), fuckyoucsharpthatifmagain);
        }

        /// <summary>Returns a copy of this item with a new ID</summary>
        public override ConsumableGroup GetCopyWithNewId(int id)
        {
            // Make a copy of the group members
            InMemoryUniqueEntityRepository<Consumable> fuckyoucsharpthatifmagain = new InMemoryUniqueEntityRepository<Consumable>();
            if (this.GroupMembers != null && this.GroupMembers.Count > 0)
            {
                foreach (Consumable consumable in this.GroupMembers.Entities.Items)
                {
                    fuckyoucsharpthatifmagain.AddOrUpdate(consumable);
                }
            }

            // Same as GetUniqueCopy, except that Name is kept verbatim.
            return new ConsumableGroup(id, this.Revision, this.Name, fuckyoucsharpthatifmagain);
        }

        public override bool CouldCollide(ConsumableGroup other)
        {
            // The collision pre-check uses only the names, through EitherContainsLowerInvariant;
            // members are not considered.
            return this.Name.EitherContainsLowerInvariant(other.Name);
        }

        /// <summary>Determines whether this consumable group collides with a preexisting consumable group.</summary>
        /// <returns>True if this consumable group creates a duplicate among the sea of all consumables.</returns>
        /// <remarks>The comparison is more lenient than the default Equals(This) method.</remarks>
        public override bool IsUniqueMatch(ConsumableGroup other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Either the same Id or the same Name, as judged by CompareLowerNoWhitespace, is
            // enough. Members and Revision play no part, so two groups with different contents but
            // matching names count as duplicates.
            return this.Id == other.Id || this.Name.CompareLowerNoWhitespace(other.Name); // names match
        }

        public override bool Equals(ConsumableGroup other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Unlike IsUniqueMatch, Id, Revision, Name and the member sets must all agree.
            return this.Id == other.Id &&
                this.Revision == other.Revision &&
                this.Name.CompareLowerNoWhitespace(other.Name) &&
                this.GroupMembersEqual(other.GroupMembers);
        }

        private bool GroupMembersEqual(IUniqueEntityRepository<Consumable> othercons)
        {
            // Both repositories must be non-null here. Equal counts plus every member of this
            // group being found by Contains in the other's items is treated as equal sets, and
            // order does not matter.
            if (this.GroupMembers.Count != othercons.Count)
            {
                return false;
            }

            foreach(var thiscon in this.GroupMembers.Entities.Items)
            {
                if (!othercons.Entities.Items.Contains(thiscon))
                {
                    return false;
                }
            }

            return true;
        }
    }

    public class ConsumableGroupJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ConsumableGroup);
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
            var groupMembers = new InMemoryUniqueEntityRepository<Consumable>();

            // GroupMembers is absent when the writer saw no members, which leaves an empty
            // repository.
            if (j.TryGetValue("GroupMembers", out JToken tok))
            {
                var ar = tok as JArray;
                for (int i = 0; i < ar.Count; i++)
                {
                    var con = ar[i].ToObject<Consumable>();
                    // Each array element holds only an Id, as WriteJson writes it. The member is
                    // rebuilt with that Id, Revision 0, its array index as both Name and
                    // Manufacturer, and empty PartType and PartNumber. For example,
                    // [{"Id":12},{"Id":15}] gives members 12 named "0" and 15 named "1", whose
                    // names differ, so IsUniqueMatch relates them only by Id.
                    groupMembers.AddOrUpdate(new Consumable(con.Id, 0, i.ToString(), i.ToString(), string.Empty, string.Empty));
                }
            }

            return new ConsumableGroup(id, rev, name, groupMembers);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var consGroup = value as ConsumableGroup;
            if (value == null)
            {
                return;
            }

            writer.WriteStartObject();
            JsonHelpers.WriteProperty(writer, "Id", consGroup.Id);
            JsonHelpers.WriteProperty(writer, "Revision", consGroup.Revision);
            JsonHelpers.WriteProperty(writer, "Name", consGroup.Name?.Trim());

            // Write out the group members
            if (consGroup.GroupMembers != null && consGroup.GroupMembers.Count > 0)
            {
                // Each member is written as an object holding only its Id; names, manufacturers
                // and part numbers are not stored with the group. The property is left out for a
                // null or empty repository.
                writer.WritePropertyName("GroupMembers");
                writer.WriteStartArray();
                foreach (var consumable in consGroup.GroupMembers.Entities.Items)
                {
                    writer.WriteStartObject();
                    writer.WritePropertyName("Id");
                    serializer.Serialize(writer, consumable.Id, typeof(int));
                    writer.WriteEndObject();
                }
                writer.WriteEndArray();
            }

            writer.WriteEndObject();
        }
    }
}
