using System;
using Newtonsoft.Json;
using Solsarel.Core.Unique;

namespace Solsarel.Core.Units
{
    /// <summary>
    /// A unit of measure: what it measures, its abbreviation and its factor to the base unit of
    /// its type (millimetre, degree, second, volt, ampere, millimetre per minute). Conversions
    /// between two units of the same type multiply by <see cref="GetConversionTo"/>.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class UnitDetail : IUniqueEntity<UnitDetail>, IEquatable<UnitDetail>
    {
        [JsonProperty]
        public int Id { get; }

        [JsonProperty]
        public int Revision { get; }

        [JsonProperty]
        public string Name { get; }

        [JsonProperty]
        public string Abbreviation { get; }

        [JsonProperty]
        public UnitDetailType UnitType { get; }

        /// <summary>Value in this unit times this factor gives the value in the base unit.</summary>
        [JsonProperty]
        public double ConversionToBase { get; }

        [JsonConstructor]
        public UnitDetail(int id, int revision, string name, string abbreviation, UnitDetailType unitType, double conversionToBase)
        {
            Id = id;
            Revision = revision;
            Name = name;
            Abbreviation = abbreviation;
            UnitType = unitType;
            ConversionToBase = conversionToBase;
        }

        public UnitDetail()
            : this(-1, 0, "New Unit", string.Empty, UnitDetailType.Linear, 1.0)
        {
        }

        /// <summary>
        /// The factor that turns a value in this unit into the other unit: 1 in to mm gives 25.4.
        /// A null unit or one of another type gives 1 (no conversion).
        /// </summary>
        public double GetConversionTo(UnitDetail other)
        {
            if (other == null || other.UnitType != UnitType || other.ConversionToBase == 0 || ReferenceEquals(this, other))
            {
                return 1.0;
            }

            return ConversionToBase / other.ConversionToBase;
        }

        /// <summary>The factor that turns a value in the other unit into this one.</summary>
        public double GetConversionFrom(UnitDetail other)
        {
            return other == null ? 1.0 : other.GetConversionTo(this);
        }

        /// <summary>The value, given in this unit, expressed in the other unit.</summary>
        public double ConvertTo(double value, UnitDetail other) => value * GetConversionTo(other);

        #region IUniqueEntity

        public UnitDetail GetUniqueCopy(int id, int uniqueKey)
        {
            return new UnitDetail(id, Revision, Name.CreateOrUpdateStringWithIndex(uniqueKey), Abbreviation.CreateOrUpdateStringWithIndex(uniqueKey), UnitType, ConversionToBase);
        }

        public UnitDetail GetCopyWithNewId(int id)
        {
            return new UnitDetail(id, Revision, Name, Abbreviation, UnitType, ConversionToBase);
        }

        public bool CouldCollide(UnitDetail entity)
        {
            return entity != null && Abbreviation.CompareLowerNoWhitespace(entity.Abbreviation);
        }

        public bool IsUniqueMatch(UnitDetail other)
        {
            if (other == null)
            {
                return false;
            }

            return ReferenceEquals(this, other) || Id == other.Id || Abbreviation.CompareLowerNoWhitespace(other.Abbreviation);
        }

        #endregion

        /// <summary>Units are equal when they measure the same quantity under one abbreviation.</summary>
        public bool Equals(UnitDetail other)
        {
            if (other is null)
            {
                return false;
            }

            return ReferenceEquals(this, other)
                || (UnitType == other.UnitType && Abbreviation.CompareLowerNoWhitespace(other.Abbreviation));
        }

        public override bool Equals(object obj) => Equals(obj as UnitDetail);

        public override int GetHashCode()
        {
            return HashCode.Combine(UnitType, (Abbreviation ?? string.Empty).RemoveWhiteSpace().ToLowerInvariant());
        }

        public override string ToString() => Abbreviation;
    }
}
