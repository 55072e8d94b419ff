/*
 * Typed ReactiveUI base that views of a MouseJogVm derive from.
 */
using System.Windows.Controls;
using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
	public class MouseJogViewBase : ReactiveUserControl<MouseJogVm>
	{

	}
}
