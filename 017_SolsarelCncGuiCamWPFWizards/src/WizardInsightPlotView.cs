/*
 * Draws a WizardInsightPlotVm directly in OnRender, without child elements. The drawing shows the
 * nominal shape: a circle, or a rectangle scaled to its width-to-height ratio. It adds dashed
 * axes, a closed path through the measured points with labelled markers, and an optional arrow
 * ending at the centre. OnRender derives one centre, one radius and one data extent, then calls
 * the four drawing steps in back-to-front order. Both the points and the arrow go through Map with
 * that shared extent, so they use the same scale. Colours come from theme brush resources, with
 * fixed fallbacks when a key is missing.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Solsarel.Cnc.Cam.Wizards;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public class WizardInsightPlotView : FrameworkElement
    {
        /// <summary>
        /// With AffectsRender, assigning a different Plot invalidates and repaints the element.
        /// Nothing here listens for changes inside the assigned object.
        /// </summary>
        public static readonly DependencyProperty PlotProperty
            = DependencyProperty.Register(nameof(Plot), typeof(WizardInsightPlotVm), typeof(WizardInsightPlotView),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public WizardInsightPlotVm Plot
        {
            get { return (WizardInsightPlotVm)GetValue(PlotProperty); }
            set { SetValue(PlotProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // The height is always 260. The width fills the available space unless that is
            // infinite, as in a horizontal StackPanel, and then it is 360.
            return new Size(double.IsInfinity(availableSize.Width) ? 360 : availableSize.Width, 260);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var width = ActualWidth;
            var height = ActualHeight;
            // Nothing is drawn before layout gives a real size or while no plot is set.
            if (width <= 0 || height <= 0 || Plot == null)
            {
                return;
            }

            var background = GetBrush("MahApps.Brushes.ThemeBackground", Brushes.White);
            var border = GetBrush("MahApps.Brushes.Gray7", Brushes.Gray);
            var axis = GetBrush("MahApps.Brushes.Gray6", Brushes.DarkGray);
            var shape = GetBrush("MahApps.Brushes.Gray4", Brushes.DimGray);
            var accent = GetBrush("MahApps.Brushes.Accent", Brushes.DodgerBlue);
            var text = GetBrush("MahApps.Brushes.Text", Brushes.Black);

            // The half-pixel offset puts the 1px border on pixel centres. Math.Max keeps the size
            // non-negative when the element is under 1px wide or tall.
            var bounds = new Rect(0.5, 0.5, Math.Max(0, width - 1), Math.Max(0, height - 1));
            drawingContext.DrawRectangle(background, new Pen(border, 1), bounds);

            // Worked example for 400x260: the centre is (200, 135.2) and the radius is max(20,
            // min(176, 98.8)) = 98.8. That gives a shapeRadius of about 90.9 and a dataRadius of
            // about 61.3.
            var center = new Point(width * 0.50, height * 0.52);
            var radius = Math.Max(20, Math.Min(width * 0.44, height * 0.38));
            var shapeRadius = radius * 0.92;
            var dataRadius = radius * 0.62;
            // The 1.35 factor leaves margin. The largest value maps to dataRadius/1.35, about
            // 45.4px in the example above, so markers stay well inside the shape.
            var dataExtent = (GetDataExtent(Plot)) * 1.35;

            DrawNominalShape(drawingContext, Plot, center, shapeRadius, shape, axis);
            DrawAxes(drawingContext, center, radius, axis, text);
            DrawMeasuredPath(drawingContext, Plot, center, dataRadius, dataExtent, accent, text, background);
            DrawCorrection(drawingContext, Plot, center, dataRadius, dataExtent, accent, text);
        }

        private void DrawNominalShape(DrawingContext drawingContext, WizardInsightPlotVm plot, Point center, double radius, Brush shapeBrush, Brush gridBrush)
        {
            var pen = new Pen(shapeBrush, 1.5);
            var fill = new SolidColorBrush(Color.FromArgb(18, 128, 128, 128));

            // A round shape always fills the full shape radius; nominal sizes are only used for
            // rectangles.
            if (plot.Kind == WizardInsightPlotKind.Round)
            {
                drawingContext.DrawEllipse(fill, pen, center, radius, radius);
                return;
            }

            // The larger side fills the radius and the other keeps its ratio. For example, width
            // 40 and height 20 give scale 40, so rectW = radius and rectH = radius/2.
            var halfW = Math.Abs(plot.NominalWidth);
            var halfH = Math.Abs(plot.NominalHeight);
            var scale = Math.Max(halfW, halfH);
            // When both sizes are zero, scale becomes 1 to avoid dividing by zero. The rectangle
            // then has zero size.
            if (scale <= 0)
            {
                scale = 1;
            }

            var rectW = radius * halfW / scale;
            var rectH = radius * halfH / scale;
            drawingContext.DrawRectangle(fill, pen, new Rect(center.X - rectW, center.Y - rectH, rectW * 2, rectH * 2));

            var dashPen = new Pen(gridBrush, 1) { DashStyle = DashStyles.Dot };
            // A dotted square at the full radius is drawn around the scaled rectangle as a fixed
            // reference frame.
            drawingContext.DrawRectangle(null, dashPen, new Rect(center.X - radius, center.Y - radius, radius * 2, radius * 2));
        }

        private void DrawAxes(DrawingContext drawingContext, Point center, double radius, Brush gridBrush, Brush textBrush)
        {
            var axisPen = new Pen(gridBrush, 1) { DashStyle = DashStyles.Dash };
            drawingContext.DrawLine(axisPen, new Point(center.X - radius, center.Y), new Point(center.X + radius, center.Y));
            drawingContext.DrawLine(axisPen, new Point(center.X, center.Y - radius), new Point(center.X, center.Y + radius));

            // This reads the Plot property rather than a parameter. The horizontal label is placed
            // near the positive end of the horizontal axis.
            DrawText(drawingContext, Plot.HorizontalAxisWord, new Point(center.X + radius - 20, center.Y + 8), textBrush, 13);
            DrawText(drawingContext, "Z", new Point(center.X + 8, center.Y - radius + 4), textBrush, 13);
        }

        private void DrawMeasuredPath(
            DrawingContext drawingContext,
            WizardInsightPlotVm plot,
            Point center,
            double dataRadius,
            double dataExtent,
            Brush accentBrush,
            Brush textBrush,
            Brush backgroundBrush)
        {
            // Each point is mapped once, and its model is kept alongside so its label can be drawn
            // at the mapped position.
            var points = plot.Points?
                .Select(x => new { Model = x, Point = Map(x.Horizontal, x.Z, center, dataRadius, dataExtent) })
                .ToList();

            if (points == null || points.Count == 0)
            {
                return;
            }

            var connector = new Pen(accentBrush, 2);
            var markerPen = new Pen(accentBrush, 2.2);
            // The modulo wraps the last point back to the first, closing the path. With a single
            // point this draws a zero-length line.
            for (var i = 0; i < points.Count; i++)
            {
                var next = points[(i + 1) % points.Count];
                drawingContext.DrawLine(connector, points[i].Point, next.Point);
            }

            // Markers are drawn after all the connectors. Their background fill then covers the
            // line ends under each label.
            foreach (var item in points)
            {
                drawingContext.DrawEllipse(backgroundBrush, markerPen, item.Point, 11, 11);
                DrawCenteredText(drawingContext, item.Model.Label, item.Point, textBrush, 12);
            }
        }

        private void DrawCorrection(DrawingContext drawingContext, WizardInsightPlotVm plot, Point center, double dataRadius, double dataExtent, Brush accentBrush, Brush textBrush)
        {
            if (!plot.HasMoveHint)
            {
                return;
            }

            // The arrow starts at the negated move offset and ends at the centre. For example,
            // MoveHorizontal 2 and MoveZ -1 start it left of and above the centre.
            var start = Map(-plot.MoveHorizontal, -plot.MoveZ, center, dataRadius, dataExtent);
            var end = center;
            var arrowPen = new Pen(accentBrush, 3);
            drawingContext.DrawLine(arrowPen, start, end);
            DrawArrowHead(drawingContext, start, end, accentBrush);
            DrawText(drawingContext, "to nominal", new Point(end.X + 10, end.Y + 10), textBrush, 13);
        }

        private static void DrawArrowHead(DrawingContext drawingContext, Point start, Point end, Brush brush)
        {
            // The arrowhead tip sits at end. Its two base corners lie 12px back along the unit
            // direction and 6px to each side along the perpendicular (px, py).
            var dx = end.X - start.X;
            var dy = end.Y - start.Y;
            var len = Math.Sqrt(dx * dx + dy * dy);
            // A zero-length arrow has no direction, so no head is drawn.
            if (len <= 0)
            {
                return;
            }

            var ux = dx / len;
            var uy = dy / len;
            var px = -uy;
            var py = ux;

            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(end, true, true);
                context.LineTo(new Point(end.X - ux * 12 + px * 6, end.Y - uy * 12 + py * 6), true, false);
                context.LineTo(new Point(end.X - ux * 12 - px * 6, end.Y - uy * 12 - py * 6), true, false);
            }

            geometry.Freeze();
            drawingContext.DrawGeometry(brush, null, geometry);
        }

        private static Point Map(double horizontal, double z, Point center, double radius, double extent)
        {
            // Data is scaled by radius/extent. Z is subtracted because screen Y grows downward
            // while Z is drawn upward.
            return new Point(
                center.X + (horizontal / extent) * radius,
                center.Y - (z / extent) * radius);
        }

        private static double GetDataExtent(WizardInsightPlotVm plot)
        {
            var extent = 0d;
            if (plot.Points != null)
            {
                foreach (var point in plot.Points)
                {
                    // The extent is the largest absolute coordinate across all points and the move
                    // hint, so one scale fits every drawn item.
                    extent = Math.Max(extent, Math.Max(Math.Abs(point.Horizontal), Math.Abs(point.Z)));
                }
            }

            if (plot.HasMoveHint)
            {
                extent = Math.Max(extent, Math.Max(Math.Abs(plot.MoveHorizontal), Math.Abs(plot.MoveZ)));
            }

            // An empty or all-zero data set falls back to 1, which keeps Map from dividing by
            // zero.
            return extent <= 0 ? 1 : extent;
        }

        private void DrawText(DrawingContext drawingContext, string value, Point point, Brush brush, double size)
        {
            var formatted = CreateText(value, brush, size);
            drawingContext.DrawText(formatted, point);
        }

        private void DrawCenteredText(DrawingContext drawingContext, string value, Point center, Brush brush, double size)
        {
            var formatted = CreateText(value, brush, size);
            // The text is shifted up and left by half its measured size so it sits centred on the
            // marker.
            drawingContext.DrawText(
                formatted,
                new Point(center.X - formatted.WidthIncludingTrailingWhitespace * 0.5, center.Y - formatted.Height * 0.5));
        }

        private FormattedText CreateText(string value, Brush brush, double size)
        {
            // The element's DPI gives PixelsPerDip, so text renders at the right size on scaled
            // displays.
            var dpi = VisualTreeHelper.GetDpi(this);
            return new FormattedText(
                value ?? string.Empty,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                new Typeface("Segoe UI"),
                size,
                brush,
                dpi.PixelsPerDip);
        }

        private Brush GetBrush(string resourceKey, Brush fallback)
        {
            // A missing resource, or one that is not a Brush, gives the fallback.
            return TryFindResource(resourceKey) as Brush ?? fallback;
        }
    }
}
