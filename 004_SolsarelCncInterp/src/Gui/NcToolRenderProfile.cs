/*
 * Immutable description of how a tool is drawn: a model path, a probe-stylus flag and the stylus
 * dimensions in millimetres.
 */
using System;

namespace Solsarel.Cnc.Interp.Gui
{
    public class NcToolRenderProfile
    {
        /// <summary>
        /// Shared default with the given model path, no probe stylus and the default stylus sizes.
        /// </summary>
        public static readonly NcToolRenderProfile Default = new NcToolRenderProfile("Resources/torch.stl");

        public string ModelPath { get; }

        public bool RenderProbeStylus { get; }

        public double StylusBallRadiusMm { get; }

        public double StylusShaftRadiusMm { get; }

        public double StylusShaftLengthMm { get; }

        public NcToolRenderProfile(
            string modelPath,
            bool renderProbeStylus = false,
            double stylusBallRadiusMm = 4.0,
            double stylusShaftRadiusMm = 0.75,
            double stylusShaftLengthMm = 80.0)
        {
            // A null path is stored as empty, so ModelPath is never null.
            this.ModelPath = modelPath ?? String.Empty;
            this.RenderProbeStylus = renderProbeStylus;
            // Zero or negative sizes fall back to the defaults, so a ball radius of -2 or 0
            // becomes 4.0.
            this.StylusBallRadiusMm = stylusBallRadiusMm <= 0.0 ? 4.0 : stylusBallRadiusMm;
            this.StylusShaftRadiusMm = stylusShaftRadiusMm <= 0.0 ? 0.75 : stylusShaftRadiusMm;
            this.StylusShaftLengthMm = stylusShaftLengthMm <= 0.0 ? 80.0 : stylusShaftLengthMm;
        }

        public bool IsSameAs(NcToolRenderProfile other)
        {
            if (other == null)
            {
                return false;
            }

            // Compares by value: model paths ignore case, and each size may differ by less than
            // 0.000001 mm.
            return
                String.Equals(this.ModelPath, other.ModelPath, StringComparison.OrdinalIgnoreCase) &&
                this.RenderProbeStylus == other.RenderProbeStylus &&
                Math.Abs(this.StylusBallRadiusMm - other.StylusBallRadiusMm) < 0.000001 &&
                Math.Abs(this.StylusShaftRadiusMm - other.StylusShaftRadiusMm) < 0.000001 &&
                Math.Abs(this.StylusShaftLengthMm - other.StylusShaftLengthMm) < 0.000001;
        }
    }
}
