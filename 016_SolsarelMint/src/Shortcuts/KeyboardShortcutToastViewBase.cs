/*
 * Gives XAML a non-generic base for the toast view's typed ReactiveUserControl.
 */
using ReactiveUI;

namespace Solsarel.Mint.Shortcuts
{
    public class KeyboardShortcutToastViewBase
        : ReactiveUserControl<KeyboardShortcutToastVm>
    {
    }
}
