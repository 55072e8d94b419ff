/*
 * Immutable inch-based geometry of a calibration gauge, with one built-in instance that is also
 * the only entry of All; CalibrationGaugeSettings reads its bore radius and full height to seed a
 * default stored profile.
 */
#nullable enable

namespace Solsarel.Cnc.Cam.Wizards
{
    using System.Collections.Generic;

    public sealed class CalibrationGauge
    {
        public static readonly CalibrationGauge Default = new(
            "MGR2010",
            1,
            0.7,
            -1.5,
            0.75,
            0.5,
            0.75,
            -0.375,
            0);

        /// <summary>
        /// All holds only Default, so any iteration over it yields that single gauge.
        /// </summary>
        public static readonly IReadOnlyList<CalibrationGauge> All = new[] { Default };

        public CalibrationGauge(
            string name,
            double boreRadiusInch,
            double boreCenterXInch,
            double boreCenterYInch,
            double fullHeightInch,
            double stepToTopHeightInch,
            double maxProbeDepthInch,
            double crossHairXInch,
            double crossHairYInch)
        {
            Name = name;
            BoreRadiusInch = boreRadiusInch;
            BoreCenterXInch = boreCenterXInch;
            BoreCenterYInch = boreCenterYInch;
            FullHeightInch = fullHeightInch;
            StepToTopHeightInch = stepToTopHeightInch;
            MaxProbeDepthInch = maxProbeDepthInch;
            CrossHairXInch = crossHairXInch;
            CrossHairYInch = crossHairYInch;
        }

        public string Name { get; }

        /// <summary>
        /// Kept as a radius: GetOrCreateProfile doubles it, so Default's 1 becomes a 2-inch bore
        /// diameter in the seeded profile.
        /// </summary>
        public double BoreRadiusInch { get; }

        public double BoreCenterXInch { get; }

        public double BoreCenterYInch { get; }

        public double FullHeightInch { get; }

        public double StepToTopHeightInch { get; }

        public double MaxProbeDepthInch { get; }

        public double CrossHairXInch { get; }

        public double CrossHairYInch { get; }
    }
}
