/*
 * Declares a settings line whose look comes from the default style keyed to this type. Content,
 * AreButtonsEnabled and ButtonClickCommand are dependency properties, so that style and the page's
 * bindings can set them.
 */
using System.Windows;
using System.Windows.Input;

namespace Solsarel.Core.Gui.WPF
{
    /// <summary>
    /// A settings line with a button showing Content that runs ButtonClickCommand; the button is
    /// enabled while AreButtonsEnabled is set and the command can run.
    /// </summary>
    public class MenuItemActionButton : MenuItemBase
    {
        public static readonly DependencyProperty ContentProperty = DependencyProperty.Register(
            nameof(Content), typeof(object), typeof(MenuItemActionButton), new PropertyMetadata(null));

        /// <summary>
        /// Defaults to true, so the button is enabled unless a binding or setter turns it off.
        /// </summary>
        public static readonly DependencyProperty AreButtonsEnabledProperty = DependencyProperty.Register(
            nameof(AreButtonsEnabled), typeof(bool), typeof(MenuItemActionButton), new PropertyMetadata(true));

        /// <summary>
        /// Null by default, meaning no command is attached until one is bound.
        /// </summary>
        public static readonly DependencyProperty ButtonClickCommandProperty = DependencyProperty.Register(
            nameof(ButtonClickCommand), typeof(ICommand), typeof(MenuItemActionButton), new PropertyMetadata(null));

        static MenuItemActionButton()
        {
            // Without this override the control would keep the style key of its base type and
            // would not pick up its own style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MenuItemActionButton), new FrameworkPropertyMetadata(typeof(MenuItemActionButton)));
        }

        public object Content
        {
            get => GetValue(ContentProperty);
            set => SetValue(ContentProperty, value);
        }

        public bool AreButtonsEnabled
        {
            get => (bool)GetValue(AreButtonsEnabledProperty);
            set => SetValue(AreButtonsEnabledProperty, value);
        }

        public ICommand ButtonClickCommand
        {
            get => (ICommand)GetValue(ButtonClickCommandProperty);
            set => SetValue(ButtonClickCommandProperty, value);
        }
    }
}
