/*
 * Declares a non-generic base class for the command-key entry view, typed to CommandKeyEntryVm, so
 * XAML can derive from it.
 */
using System.Reactive.Disposables;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation.Peers;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    public class CommandKeyEntryViewBase : ReactiveUserControl<CommandKeyEntryVm>
    {        
    }
}
