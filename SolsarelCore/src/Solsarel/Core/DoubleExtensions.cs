using System;

namespace Solsarel.Core
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// Equality within 1/scaledVariance: a scaled variance of 10^6 lets the two differ by
        /// less than 0.000001.
        /// </summary>
        public static bool IsEqual(this double value, double other, double scaledVariance)
        {
            if (value.Equals(other))
            {
                return true;
            }

            return Math.Abs(value - other) * scaledVariance < 1.0;
        }
    }
}
