/*
 * Declares the typed reactive base control for the THC debug view.
 */
using System.Diagnostics.CodeAnalysis;

using ReactiveUI;

using Solsarel.Cnc.Plasma.Gui.WPF;


namespace Solsarel.Cnc.Plasma.Gui.WPF
{
	public class PlasmaThcDebugViewBase :
		ReactiveUserControl<PlasmaThcDebugVm>
	{
	}
}
