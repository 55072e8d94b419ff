using System.Windows;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A settings line editing a number as text: Value is a string, so that the binding's
    /// StringFormat shapes the shown number and the binding converts the edited text back.
    /// </summary>
    public class MenuItemNumber : MenuItemBase
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(string), typeof(MenuItemNumber),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(MenuItemNumber), new PropertyMetadata(false));

        static MenuItemNumber()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemNumber), new FrameworkPropertyMetadata(typeof(MenuItemNumber)));
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }
    }
}
