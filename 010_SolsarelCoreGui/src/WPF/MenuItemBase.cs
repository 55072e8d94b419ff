using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A line of a settings page: its title on the left, its editor on the right.
    /// </summary>
    public abstract class MenuItemBase : Control
    {
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(MenuItemBase), new PropertyMetadata(null));

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }
    }
}
