/*
 * Code-behind for the input-binding page that turns key-down and key-up events from WPF keys into
 * virtual-key codes and forwards them to the view model.
 */
using ReactiveUI;
using Solsarel.Core.Gui;
using System.Windows.Input;

namespace Solsarel.Mint.Settings.Gui
{
    public class InputBindingSettingsViewBase : ReactiveUserControl<InputBindingSettingsVm> { }

    public partial class InputBindingSettingsView : InputBindingSettingsViewBase
    {
        public InputBindingSettingsView()
        {
            InitializeComponent();
            Focusable = true;
        }

        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // Pulling focus onto the control, which the constructor made focusable, keeps the
            // following keystrokes directed at it.
            this.Focus();
            ViewModel?.KeyboardKeyPressed(KeyInterop.VirtualKeyFromKey(e.Key));
        }

        private void HandleKeyUp(object sender, KeyEventArgs e)
        {
            ViewModel?.KeyboardKeyReleased(KeyInterop.VirtualKeyFromKey(e.Key));
        }
    }
}
