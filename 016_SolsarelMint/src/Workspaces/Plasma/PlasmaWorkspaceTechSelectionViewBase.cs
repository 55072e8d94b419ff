/*
 * Gives the tech selection view a typed ReactiveUserControl base.
 */
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Plasma
{
	public class PlasmaWorkspaceTechSelectionViewBase : ReactiveUserControl<PlasmaWorkspaceTechSelectionVm>
	{
	}
}
