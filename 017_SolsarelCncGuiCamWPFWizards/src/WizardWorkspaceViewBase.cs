/*
 * Closes ReactiveUserControl over WizardWorkspaceVm as a plain, non-generic class, which
 * WizardWorkspaceView derives from.
 */
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards {
	public class WizardWorkspaceViewBase : ReactiveUserControl<WizardWorkspaceVm> {


	}
}
