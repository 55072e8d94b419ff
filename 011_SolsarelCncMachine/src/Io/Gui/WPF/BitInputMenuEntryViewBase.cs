/*
 * Closes ReactiveUserControl over BitInputMenuEntryVm as a non-generic base class for the bit
 * input menu entry view.
 */
using Solsarel.Cnc.Machine.Io.Gui;
using ReactiveUI;
using System.Windows.Controls;


namespace Solsarel.Cnc.Machine.Io.Gui.WPF
{
    public class BitInputMenuEntryViewBase : ReactiveUserControl<BitInputMenuEntryVm>
    {
    }
}
