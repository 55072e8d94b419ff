/*
 * A sealed WPF toolbar button that acts as a separator, with its style, name and tooltip fixed by
 * static values used both as dependency-property defaults and as constructor arguments.
 */
using devDept.Velsadex.Converters;

namespace devDept.Velsadex
{
    [System.ComponentModel.TypeConverter(typeof(DefaultToolBarButtonConverter<ToolBarSeparator>))]
    public sealed class ToolBarSeparator : DefaultToolBarButton
    {
        #region Constructors

        /// <summary>
        /// Visible and enabled come from the base class defaults.
        /// </summary>
        public ToolBarSeparator() : this(ToolTipText, Style, DefaultToolBarButton.DefaultVisible(), DefaultToolBarButton.DefaultEnabled()) { }

        /// <summary>
        /// Overrides apply to this type only, so other buttons keep their own defaults.
        /// </summary>
        static ToolBarSeparator()
        {
            ToolBarButton.StyleModeProperty.OverrideMetadata(
                typeof(ToolBarSeparator),
                new System.Windows.FrameworkPropertyMetadata(Style));

            System.Windows.FrameworkElement.NameProperty.OverrideMetadata(
                typeof(ToolBarSeparator),
                new System.Windows.FrameworkPropertyMetadata(Name));

                ToolBarButton.ToolTipTextProperty.OverrideMetadata(
                typeof(ToolBarSeparator),
                new System.Windows.FrameworkPropertyMetadata(ToolTipText));


        }

        /// <summary>
        /// The base receives null first and the fixed Name.
        /// </summary>
        public ToolBarSeparator(string toolTipText, styleType style, bool visible, bool enabled) :
            base(null, Name, toolTipText, style, visible, enabled) { }

       /// <summary>
       /// Yields the class name, "ToolBarSeparator".
       /// </summary>
       static string Name => $"{nameof(ToolBarSeparator)}";
        static string ToolTipText => $"{nameof(ToolBarSeparator)}";
        static styleType Style => styleType.Separator;

        #endregion
    }
}
