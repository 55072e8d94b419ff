using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A titled group of a settings page holding its menu items one below the other.
    /// </summary>
    public class MenuItemGroup : ItemsControl
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(MenuItemGroup), new PropertyMetadata(null));

        static MenuItemGroup()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemGroup), new FrameworkPropertyMetadata(typeof(MenuItemGroup)));
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
