/*
 * Pairs an integer plasma quality with its display text and leaves JSON handling to its converter.
 * Equality and hashing use Quality only, so two wrappers with different display text count as
 * equal.
 */
using Newtonsoft.Json;
using System;

namespace Solsarel.Tech.Plasma
{
    [JsonConverter(typeof(PlasmaQualityWrapperJsonConverter))]
    public class PlasmaQualityWrapper : IEquatable<PlasmaQualityWrapper>
    {
        public int Quality { get; }
        public string DisplayValue { get; }

        public PlasmaQualityWrapper(int quality, string displayValue)
        {
            Quality = quality;
            DisplayValue = displayValue;
        }

        #region Equality
        /// <summary>
        /// Never equal to null; the display text plays no part in the comparison.
        /// </summary>
        public bool Equals(PlasmaQualityWrapper other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return this.Quality == other.Quality;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PlasmaQualityWrapper);
        }

        public override int GetHashCode()
        {
            return Quality.GetHashCode();
        }

        /// <summary>
        /// Object.Equals settles a null on either side before it calls the instance Equals.
        /// </summary>
        public static bool operator ==(PlasmaQualityWrapper left, PlasmaQualityWrapper right)
        {
            return Object.Equals(left, right);
        }

        public static bool operator !=(PlasmaQualityWrapper left, PlasmaQualityWrapper right)
        {
            return !Object.Equals(left, right);
        }
        #endregion
    }
}
