/*
 * Typed ReactiveUI base for the overridable bit input menu entry view.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Io.Gui.WPF
{
	public class OverridableBitInputMenuEntryViewBase : ReactiveUserControl<OverridableBitInputMenuEntryVm>
	{
		
	}
}
