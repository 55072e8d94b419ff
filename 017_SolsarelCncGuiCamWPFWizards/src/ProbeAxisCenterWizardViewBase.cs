/*
 * Closes ReactiveUserControl over ProbeAxisCenterWizardVm, giving views a non-generic base class
 * to derive from.
 */
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards{
	public class ProbeAxisCenterWizardViewBase: ReactiveUserControl<ProbeAxisCenterWizardVm>{
		public ProbeAxisCenterWizardViewBase(){
		}
	}
}
