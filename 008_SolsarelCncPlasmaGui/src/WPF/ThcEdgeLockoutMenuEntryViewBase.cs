using ReactiveUI;

namespace Solsarel.Cnc.Plasma.Gui.WPF
{
	/// <summary>
	/// Non-generic base so ThcEdgeLockoutMenuEntryView.xaml can derive from the generic
	/// ReactiveUserControl.
	/// </summary>
	public class ThcEdgeLockoutMenuEntryViewBase : ReactiveUserControl<ThcEdgeLockoutMenuEntryVm>
	{
	}
}
