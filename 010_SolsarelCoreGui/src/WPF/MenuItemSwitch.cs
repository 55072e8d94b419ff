/*
 * Declares a settings line with an on/off Value, bindable to its source in both directions by
 * default.
 */
using System.Windows;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A settings line with an on/off switch for Value.
    /// </summary>
    public class MenuItemSwitch : MenuItemBase
    {
        /// <summary>
        /// Starts as false, and a plain binding sends each toggle back to its source.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(bool), typeof(MenuItemSwitch),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static MenuItemSwitch()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemSwitch), new FrameworkPropertyMetadata(typeof(MenuItemSwitch)));
        }

        public bool Value
        {
            get => (bool)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }
}
