using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Solsarel.Core;
using Solsarel.Core.Unique;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Identity is the Id alone; an entry has no name or Uuid.
    /// </summary>
    [JsonConverter(typeof(ConsumableUsageEntryJsonConverter))]
    public class ConsumableUsageEntry : PlasmaTechEntityBase<ConsumableUsageEntry>
    {
        /// <summary>
        /// After the default constructor, both times hold DateTime.MinValue.
        /// </summary>
        public DateTime StartTime { get; }
        public DateTime EndTime { get; }

        /// <summary>Constructor</summary>
        public ConsumableUsageEntry(int id, int revision, DateTime startTime, DateTime endTime)
            : base(id, revision)
        {
            // Set properties and class data
            this.StartTime = startTime;
            this.EndTime = endTime;
        }

        /// <summary>Constructor</summary>
        public ConsumableUsageEntry()
            : base(-1, 0)
        {
        }

        /// <summary>Gets a copy of this item with a new ID</summary>
        public override ConsumableUsageEntry GetUniqueCopy(int id, int index)
        {
            // The index is not used because there is no name to make distinct, so this returns the
            // same as GetCopyWithNewId.
            return new ConsumableUsageEntry(id, this.Revision, this.StartTime, this.EndTime);
        }

        /// <summary>Returns a copy of this item with a new ID</summary>
        public override ConsumableUsageEntry GetCopyWithNewId(int id)
        {
            return new ConsumableUsageEntry(id, this.Revision, this.StartTime, this.EndTime);
        }

        public override bool CouldCollide(ConsumableUsageEntry other)
        {
            // Only the Id matters here and in IsUniqueMatch, so entries with identical times but
            // different Ids are not duplicates.
            return other.Id == Id;
        }

        /// <summary>Determines whether this usage entry collides with a preexisting usage entry.</summary>
        /// <returns>True if this usage entry creates a duplicate among all usage entries.</returns>
        /// <remarks>The comparison is more lenient than the default Equals(This) method.</remarks>
        public override bool IsUniqueMatch(ConsumableUsageEntry other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Id == other.Id;
        }

        public override bool Equals(ConsumableUsageEntry other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return this.Id == other.Id &&
                this.Revision == other.Revision &&
                this.StartTime == other.StartTime &&
                this.EndTime == other.EndTime;
        }
    }
}
