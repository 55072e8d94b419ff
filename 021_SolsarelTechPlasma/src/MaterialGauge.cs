/*
 * An immutable gauge entry whose Id, revision, name and thickness are fixed at construction.
 * Copies made for the entity repository get a new Id, and optionally a name carrying an index.
 * IsUniqueMatch is loose, needing the same Id or a matching name, while Equals needs Id, revision,
 * name and a thickness within the scaled tolerance.
 */
using System;
using Solsarel.Core;
using Newtonsoft.Json;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// One named sheet gauge of a material's gauge table, its thickness in inches. Gauges are written
    /// with their public properties and read through the full constructor.
    /// </summary>
    public sealed class MaterialGauge : PlasmaTechEntityBase<MaterialGauge>
    {
        public static readonly double SCALED_VARIANCE = Math.Pow(10, 6);

        public string Name { get; }
        public double Thickness { get; }

        [JsonConstructor]
        public MaterialGauge(int id, int revision, string name, double thickness) : base(id, revision)
        {
            Name = name;
            Thickness = thickness;
        }

        /// <summary>
        /// Copies every field into a new instance with the same Id.
        /// </summary>
        public MaterialGauge(MaterialGauge other) : this(other.Id, other.Revision, other.Name, other.Thickness)
        {
        }

        /// <summary>
        /// A new gauge has Id -1, revision 0 and thickness 0.
        /// </summary>
        public MaterialGauge() : base(-1, 0)
        {
            Name = "New Gauge";
        }

        public override MaterialGauge GetUniqueCopy(int id, int index) =>
            new MaterialGauge(id, Revision, Name.CreateOrUpdateStringWithIndex(index), Thickness);

        public override MaterialGauge GetCopyWithNewId(int id) => new MaterialGauge(id, Revision, Name, Thickness);

        public override bool CouldCollide(MaterialGauge other) => Name.EitherContainsLowerInvariant(other.Name);

        public override bool IsUniqueMatch(MaterialGauge other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            // Either a shared Id or a matching name is enough, so two gauges with different Ids
            // but the same name count as one.
            return Id == other.Id || Name.CompareLowerNoWhitespace(other.Name);
        }

        public override bool Equals(MaterialGauge other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            return Id == other.Id && Revision == other.Revision && Name.CompareLowerNoWhitespace(other.Name) &&
                   Thickness.IsEqual(other.Thickness, SCALED_VARIANCE);
        }
    }
}
