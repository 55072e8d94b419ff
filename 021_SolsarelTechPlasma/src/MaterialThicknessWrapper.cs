/*
 * Holds a material thickness with its display name as an immutable value whose equality combines a
 * Thickness check through IsEqual with a FriendlyName check through CompareLowerNoWhitespace. The
 * == and != operators and Equals(object) all lead to the typed Equals.
 */
using Solsarel.Core;
using Newtonsoft.Json;
using System;

namespace Solsarel.Tech.Plasma
{
    [JsonConverter(typeof(MaterialThicknessWrapperJsonConverter))]
    public class MaterialThicknessWrapper : IEquatable<MaterialThicknessWrapper>
    {
        /// <summary>
        /// Evaluates to 1,000,000 and is passed as the second argument to IsEqual when thicknesses
        /// are compared.
        /// </summary>
        public static readonly double MATERIAL_SCALED_VARIANCE = Math.Pow(10, 6);

        public double Thickness { get; }
        public string FriendlyName { get; }

        public MaterialThicknessWrapper(double thickness, string friendlyName)
        {
            Thickness = thickness;
            FriendlyName = friendlyName;
        }

        public bool Equals(MaterialThicknessWrapper other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Thickness.IsEqual(other.Thickness, MATERIAL_SCALED_VARIANCE)
                    && FriendlyName.CompareLowerNoWhitespace(other.FriendlyName);
        }

        public override bool Equals(object obj)
        {
            // The as-cast yields null for null or for any other type, so such arguments return
            // false.
            MaterialThicknessWrapper Version = obj as MaterialThicknessWrapper;

            return Version != null && Equals(Version);
        }

        /// <summary>
        /// Only Thickness is hashed, so wrappers that differ only in FriendlyName land in the same
        /// bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return Thickness.GetHashCode();
        }

        public static bool operator ==(MaterialThicknessWrapper left, MaterialThicknessWrapper right)
        {
            // Static object.Equals returns true for the same reference or two nulls, and false if
            // just one side is null, before it calls the override.
            return Equals(left, right);
        }

        public static bool operator !=(MaterialThicknessWrapper left, MaterialThicknessWrapper right)
        {
            return !Equals(left, right);
        }
    }
}
