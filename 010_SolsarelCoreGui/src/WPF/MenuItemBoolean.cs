/*
 * Declares a settings line holding a bool Value that the page can bind to its source in both
 * directions.
 */
using System.Windows;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A settings line with a check box for Value.
    /// </summary>
    public class MenuItemBoolean : MenuItemBase
    {
        /// <summary>
        /// BindsTwoWayByDefault writes each change back to the bound source without needing
        /// Mode=TwoWay.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(bool), typeof(MenuItemBoolean),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static MenuItemBoolean()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemBoolean), new FrameworkPropertyMetadata(typeof(MenuItemBoolean)));
        }

        public bool Value
        {
            get => (bool)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
    }
}
