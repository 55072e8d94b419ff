/*
 * Closes the ReactiveUI user control over ProbeRoundTubeWizardVm, giving views a non-generic base
 * class to derive from.
 */
using System.Reactive.Disposables;
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;


namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public class ProbeRoundTubeWizardViewBase : ReactiveUserControl<ProbeRoundTubeWizardVm>
    {
        public ProbeRoundTubeWizardViewBase()
        {
        }
    }
}
