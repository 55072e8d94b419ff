// Stand-in for the MahApps.Metro.IconPacks package: PackIconMaterial, the control that shows a
// Material icon of the chosen Kind in its Foreground. The icon drawings are not part of this
// stand-in: it draws the kind's initials (the capitals of its name, e.g. ContentSave as "CS"),
// scaled to fit the control (16 by 16 unless sized), and nothing for None.
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MahApps.Metro.IconPacks
{
    public class PackIconMaterial : Control
    {
        private const double DefaultSize = 16.0;

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind),
            typeof(PackIconMaterialKind),
            typeof(PackIconMaterial),
            new FrameworkPropertyMetadata(PackIconMaterialKind.None, FrameworkPropertyMetadataOptions.AffectsRender));

        static PackIconMaterial()
        {
            ForegroundProperty.OverrideMetadata(
                typeof(PackIconMaterial),
                new FrameworkPropertyMetadata(
                    SystemColors.ControlTextBrush,
                    FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public PackIconMaterialKind Kind
        {
            get => (PackIconMaterialKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        /// <summary>
        /// The text drawn for a kind: the capitals of its name.
        /// </summary>
        private static string GetGlyph(PackIconMaterialKind kind)
        {
            if (kind == PackIconMaterialKind.None)
            {
                return string.Empty;
            }

            return new string(kind.ToString().Where(char.IsUpper).ToArray());
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(Math.Min(DefaultSize, constraint.Width), Math.Min(DefaultSize, constraint.Height));
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            return arrangeBounds;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            var glyph = GetGlyph(Kind);
            var size = RenderSize;
            if (glyph.Length == 0 || size.Width <= 0 || size.Height <= 0)
            {
                return;
            }

            var text = new FormattedText(
                glyph,
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface(FontFamily, FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                size.Height,
                Foreground ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            var scale = Math.Min(size.Width / Math.Max(text.Width, 1.0), size.Height / Math.Max(text.Height, 1.0));
            var offsetX = (size.Width - text.Width * scale) / 2.0;
            var offsetY = (size.Height - text.Height * scale) / 2.0;

            drawingContext.PushTransform(new MatrixTransform(scale, 0, 0, scale, offsetX, offsetY));
            drawingContext.DrawText(text, new Point(0, 0));
            drawingContext.Pop();
        }
    }
}
