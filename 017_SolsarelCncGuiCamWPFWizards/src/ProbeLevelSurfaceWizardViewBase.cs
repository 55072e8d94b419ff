/*
 * Fixes the ReactiveUI user control's view model type to ProbeLevelSurfaceWizardVm; the empty
 * constructor adds no setup.
 */
using Solsarel.Cnc.Cam.Wizards;

using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards {

    public class ProbeLevelSurfaceWizardViewBase : ReactiveUserControl<ProbeLevelSurfaceWizardVm> {

        public ProbeLevelSurfaceWizardViewBase() {
        }
    }
}
