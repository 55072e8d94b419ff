/*
 * Describes a gas as an entity with an id, a revision, a name and an optional abbreviation,
 * serialized through GasJsonConverter. One copy method only swaps in a new id. The other also
 * makes the name and abbreviation distinct by an index. The three comparisons differ in
 * strictness: CouldCollide looks at names only, IsUniqueMatch needs any one identifying field to
 * match, and Equals needs all four fields to agree.
 */
using Solsarel.Core;
using Newtonsoft.Json;

namespace Solsarel.Tech.Plasma {
    [JsonConverter(typeof(GasJsonConverter))]
    public sealed class Gas : PlasmaTechEntityBase<Gas> {
        public string Name { get; }
        public string Abbreviation { get; }

        public Gas(int id, int revision, string name, string abbreviation) : base(id, revision) {
            Name = name;
            Abbreviation = abbreviation;
        }

        public Gas(Gas other) : this(other.Id, other.Revision, other.Name, other.Abbreviation) {
        }

        /// <summary>
        /// Starts with id -1, revision 0, a placeholder name and a null abbreviation.
        /// </summary>
        public Gas() : base(-1, 0) {
            Name = "New Gas";
        }

        public override Gas GetUniqueCopy(int id, int index) {
            // The null-conditional keeps a null abbreviation null instead of throwing.
            return new Gas(id, Revision, Name.CreateOrUpdateStringWithIndex(index), Abbreviation?.CreateOrUpdateStringWithIndex(index));
        }

        public override Gas GetCopyWithNewId(int id) {
            return new Gas(id, Revision, Name, Abbreviation);
        }

        public override bool CouldCollide(Gas other) {
            return Name.EitherContainsLowerInvariant(other.Name);
        }

        public override bool IsUniqueMatch(Gas other) {
            if(other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            // Any single match of id, name or abbreviation is enough, unlike Equals, which needs
            // all four to agree.
            // A blank abbreviation (a new entry's) matches none.
            return Id == other.Id || Name.CompareLowerNoWhitespace(other.Name) || !string.IsNullOrWhiteSpace(Abbreviation) && Abbreviation.CompareLowerNoWhitespace(other.Abbreviation);
        }

        public override bool Equals(Gas other) {
            if (other == null) {
                return false;
            }

            if (ReferenceEquals(this, other)) {
                return true;
            }

            return Id == other.Id && Revision == other.Revision && Name.CompareLowerNoWhitespace(other.Name) && Abbreviation.CompareLowerNoWhitespace(other.Abbreviation);
        }
    }
}
