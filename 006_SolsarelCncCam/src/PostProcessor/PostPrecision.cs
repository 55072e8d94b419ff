/*
 * Bundles output decimals with a derived format string and step, plus a separate comparison
 * tolerance.
 */
using System;

namespace Solsarel.Cnc.Cam.PostProcessor
{
    public class PostPrecision
    {
        public int Decimals { get; private set; }
        public string FormatString { get; private set; }
        public double Precision { get; private set; }

        public double Tolerance { get;  private set; }

        /// <summary>
        /// Three decimals give format F3 and Precision 0.001; Tolerance is kept as passed.
        /// </summary>
        public PostPrecision(int decimals, double tolerance)
        {
            Decimals = decimals;
            FormatString = "F" + decimals.ToString();
            Precision = Math.Pow(10, -Decimals);
            Tolerance = tolerance;
        }
    }
}
