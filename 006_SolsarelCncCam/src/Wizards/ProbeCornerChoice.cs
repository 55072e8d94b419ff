using System;

namespace Solsarel.Cnc.Cam.Wizards
{
    /// <summary>
    /// Plain value object describing one reusable wizard probe corner.
    /// </summary>
    public sealed class ProbeCornerChoice
    {
        /// <summary>
        /// Initializes a new probe-corner choice and its illustration geometry.
        /// </summary>
        /// <param name="firstAxisWord">Axis completed by the first probe.</param>
        /// <param name="firstSign">First approach sign.</param>
        /// <param name="secondAxisWord">Axis completed by the second probe.</param>
        /// <param name="secondSign">Second approach sign.</param>
        public ProbeCornerChoice(string firstAxisWord, int firstSign, string secondAxisWord, int secondSign)
        {
            // The assignments must run first: the labels, the key and ConfigureDiagram all read
            // these properties, and NeedsGuardedSideDepth reads FirstAxisWord.
            FirstAxisWord = firstAxisWord;
            FirstSign = firstSign;
            SecondAxisWord = secondAxisWord;
            SecondSign = secondSign;
            // For ("X", 1, "Y", -1) this gives "+X then -Y". A sign of zero counts as positive and
            // shows as "+".
            DisplayName = string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0} then {1}",
                GetSignedAxis(FirstSign, FirstAxisWord),
                GetSignedAxis(SecondSign, SecondAxisWord));
            // For ("X", 1, "Y", -1) this gives "px_ny". A null axis throws here, because
            // GetKeyPart calls ToLowerInvariant on it.
            DiagramKey = string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0}_{1}",
                GetKeyPart(FirstSign, FirstAxisWord),
                GetKeyPart(SecondSign, SecondAxisWord));
            // This runs last because it branches on the signs and on NeedsGuardedSideDepth, which
            // must already be set.
            ConfigureDiagram();
        }

        /// <summary>
        /// Gets the operator-facing label for the ComboBox.
        /// </summary>
        public string DisplayName
        {
            get;
        }

        /// <summary>
        /// Gets the stable technical key that selects the matching illustration.
        /// </summary>
        public string DiagramKey
        {
            get;
        }

        /// <summary>
        /// Gets the axis measured by the first stylus contact.
        /// </summary>
        public string FirstAxisWord
        {
            get;
        }

        /// <summary>
        /// Gets the first approach sign.
        /// </summary>
        public int FirstSign
        {
            get;
        }

        /// <summary>
        /// Gets the second measured axis.
        /// </summary>
        public string SecondAxisWord
        {
            get;
        }

        /// <summary>
        /// Gets the second approach sign.
        /// </summary>
        public int SecondSign
        {
            get;
        }

        /// <summary>
        /// Gets whether this corner starts with a Z probe and needs an explicit safe side depth.
        /// </summary>
        public bool NeedsGuardedSideDepth => this.FirstAxisWord == "Z";

        /// <summary>
        /// Gets the reusable illustration part X coordinate.
        /// </summary>
        public double PartX { get; private set; }

        /// <summary>
        /// Gets the reusable illustration part Y coordinate.
        /// </summary>
        public double PartY { get; private set; }

        /// <summary>
        /// Gets the reusable illustration part width.
        /// </summary>
        public double PartWidth { get; private set; }

        /// <summary>
        /// Gets the reusable illustration part height.
        /// </summary>
        public double PartHeight { get; private set; }

        /// <summary>
        /// Gets the illustrated outside corner X coordinate.
        /// </summary>
        public double CornerX { get; private set; }

        /// <summary>
        /// Gets the illustrated outside corner Y coordinate.
        /// </summary>
        public double CornerY { get; private set; }

        /// <summary>
        /// Gets the horizontal corner-edge start X coordinate.
        /// </summary>
        public double CornerHorizontalX1 { get; private set; }

        /// <summary>
        /// Gets the horizontal corner-edge end X coordinate.
        /// </summary>
        public double CornerHorizontalX2 { get; private set; }

        /// <summary>
        /// Gets the horizontal corner-edge Y coordinate.
        /// </summary>
        public double CornerHorizontalY { get; private set; }

        /// <summary>
        /// Gets the vertical corner-edge X coordinate.
        /// </summary>
        public double CornerVerticalX { get; private set; }

        /// <summary>
        /// Gets the vertical corner-edge start Y coordinate.
        /// </summary>
        public double CornerVerticalY1 { get; private set; }

        /// <summary>
        /// Gets the vertical corner-edge end Y coordinate.
        /// </summary>
        public double CornerVerticalY2 { get; private set; }

        /// <summary>
        /// Gets the first approach start X coordinate.
        /// </summary>
        public double Arrow1X1 { get; private set; }

        /// <summary>
        /// Gets the first approach start Y coordinate.
        /// </summary>
        public double Arrow1Y1 { get; private set; }

        /// <summary>
        /// Gets the first approach end X coordinate.
        /// </summary>
        public double Arrow1X2 { get; private set; }

        /// <summary>
        /// Gets the first approach end Y coordinate.
        /// </summary>
        public double Arrow1Y2 { get; private set; }

        /// <summary>
        /// Gets the second approach start X coordinate.
        /// </summary>
        public double Arrow2X1 { get; private set; }

        /// <summary>
        /// Gets the second approach start Y coordinate.
        /// </summary>
        public double Arrow2Y1 { get; private set; }

        /// <summary>
        /// Gets the second approach end X coordinate.
        /// </summary>
        public double Arrow2X2 { get; private set; }

        /// <summary>
        /// Gets the second approach end Y coordinate.
        /// </summary>
        public double Arrow2Y2 { get; private set; }

        /// <summary>
        /// Gets the first stylus star X coordinate.
        /// </summary>
        public double StylusX { get; private set; }

        /// <summary>
        /// Gets the first stylus star Y coordinate.
        /// </summary>
        public double StylusY { get; private set; }

        /// <summary>
        /// Gets the first stylus thread-line X coordinate.
        /// </summary>
        public double StylusLineX { get; private set; }

        /// <summary>
        /// Gets the first stylus thread-line upper Y coordinate.
        /// </summary>
        public double StylusLineY1 { get; private set; }

        /// <summary>
        /// Gets the first stylus thread-line lower Y coordinate.
        /// </summary>
        public double StylusLineY2 { get; private set; }

        /// <summary>
        /// Gets the first signed axis label.
        /// </summary>
        public string FirstLabel { get; private set; }

        /// <summary>
        /// Gets the first signed axis label X coordinate.
        /// </summary>
        public double FirstLabelX { get; private set; }

        /// <summary>
        /// Gets the first signed axis label Y coordinate.
        /// </summary>
        public double FirstLabelY { get; private set; }

        /// <summary>
        /// Gets the second signed axis label.
        /// </summary>
        public string SecondLabel { get; private set; }

        /// <summary>
        /// Gets the second signed axis label X coordinate.
        /// </summary>
        public double SecondLabelX { get; private set; }

        /// <summary>
        /// Gets the second signed axis label Y coordinate.
        /// </summary>
        public double SecondLabelY { get; private set; }

        /// <summary>
        /// Returns the operator-facing label used by the ComboBox.
        /// </summary>
        /// <returns>The corner display name.</returns>
        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Any sign of zero or more gives "+", and only negative signs give "-". A null axis
        /// formats as just the sign.
        /// </summary>
        private static string GetSignedAxis(int sign, string axis)
        {
            return string.Format(
                System.Globalization.CultureInfo.InvariantCulture,
                "{0}{1}",
                sign >= 0 ? "+" : "-",
                axis);
        }

        /// <summary>
        /// Like GetSignedAxis, zero maps to "p". The axis is lower-cased so the key does not depend
        /// on the casing of the axis word passed in.
        /// </summary>
        private static string GetKeyPart(int sign, string axis)
        {
            return string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", sign >= 0 ? "p" : "n", axis.ToLowerInvariant());
        }

        /// <summary>
        /// Each branch sets every drawing property, so the illustration never mixes values from
        /// both layouts. The geometry branches test "&gt; 0" while the labels test "&gt;= 0", so a
        /// sign of zero is labelled "+" but drawn with the negative layout.
        /// </summary>
        private void ConfigureDiagram()
        {
            FirstLabel = GetSignedAxis(FirstSign, FirstAxisWord);
            SecondLabel = GetSignedAxis(SecondSign, SecondAxisWord);
            // A first Z probe is drawn as a vertical move down onto the corner, and the second
            // probe as a horizontal move. Other corners draw the first probe horizontally and the
            // second vertically.
            if (NeedsGuardedSideDepth)
            {
                CornerX = 72;
                CornerY = 42;
                CornerHorizontalY = CornerY;
                CornerVerticalX = CornerX;
                CornerVerticalY1 = CornerY;
                CornerVerticalY2 = 88;
                Arrow1X1 = CornerX;
                Arrow1Y1 = 12;
                Arrow1X2 = CornerX;
                // The arrow stops 7 units short of the corner at Y 42, so its head does not
                // overlap the corner line.
                Arrow1Y2 = 35;
                FirstLabelX = CornerX - 16;
                FirstLabelY = 2;
                Arrow2Y1 = 70;
                Arrow2Y2 = 70;
                // The stylus is drawn 34 units to the side that SecondSign selects: at X 106 when
                // SecondSign is positive, otherwise at X 38.
                StylusLineX = CornerX + (SecondSign > 0 ? 34 : -34);
                StylusLineY1 = 14;
                StylusLineY2 = 36;
                // The star is shifted 5 units left of the thread line. The same offset is used in
                // the other layout.
                StylusX = StylusLineX - 5;
                StylusY = 31;
                if (SecondSign > 0)
                {
                    CornerHorizontalX1 = CornerX;
                    CornerHorizontalX2 = 126;
                    Arrow2X1 = 20;
                    // The arrow stops 9 units before the corner at X 72, from either side: 63 here
                    // and 81 in the else branch.
                    Arrow2X2 = 63;
                    SecondLabelX = 20;
                    SecondLabelY = 50;
                }
                else
                {
                    CornerHorizontalX1 = 18;
                    CornerHorizontalX2 = CornerX;
                    Arrow2X1 = 124;
                    Arrow2X2 = 81;
                    SecondLabelX = 108;
                    SecondLabelY = 50;
                }
                // This return keeps the side-probe layout below from overwriting the Z layout.
                return;
            }
            CornerX = 72;
            CornerY = 48;
            CornerHorizontalY = CornerY;
            CornerVerticalX = CornerX;
            CornerVerticalY1 = CornerY;
            // The vertical edge runs away from the second approach: downward to 90 when that
            // approach is positive, upward to 10 otherwise.
            CornerVerticalY2 = SecondSign > 0 ? 90 : 10;
            // The first arrow runs level with the corner edge at Y 48.
            Arrow1Y1 = CornerY;
            Arrow1Y2 = CornerY;
            if (FirstSign > 0)
            {
                CornerHorizontalX1 = CornerX;
                CornerHorizontalX2 = 126;
                Arrow1X1 = 20;
                Arrow1X2 = 63;
                FirstLabelX = 20;
                FirstLabelY = 26;
            }
            else
            {
                CornerHorizontalX1 = 18;
                CornerHorizontalX2 = CornerX;
                Arrow1X1 = 124;
                Arrow1X2 = 81;
                FirstLabelX = 108;
                FirstLabelY = 26;
            }
            Arrow2X1 = CornerX;
            Arrow2X2 = CornerX;
            if (SecondSign > 0)
            {
                Arrow2Y1 = 88;
                // The arrow ends 8 units past the corner line at Y 48: at 56 when coming from
                // below, and at 40 when coming from above.
                Arrow2Y2 = 56;
                SecondLabelX = CornerX - 16;
                SecondLabelY = 72;
            }
            else
            {
                Arrow2Y1 = 10;
                Arrow2Y2 = 40;
                SecondLabelX = CornerX - 16;
                SecondLabelY = 0;
            }
            // The stylus sits above the start of the first arrow. With CornerY 48 the thread runs
            // from Y 20 to 41, and the star is drawn at Y 37.
            StylusLineX = Arrow1X1;
            StylusLineY1 = Arrow1Y1 - 28;
            StylusLineY2 = Arrow1Y1 - 7;
            StylusX = StylusLineX - 5;
            StylusY = StylusLineY2 - 4;
        }
    }
}
