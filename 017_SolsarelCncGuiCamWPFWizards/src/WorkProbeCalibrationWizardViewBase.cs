/*
 * Closes ReactiveUserControl over WorkProbeCalibrationWizardVm as a concrete, non-generic type
 * that other classes can derive from.
 */
using System.Reactive.Disposables;

using ReactiveUI;

using Solsarel.Cnc.Cam.Wizards;
using Solsarel.Core.Gui.WPF;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public class WorkProbeCalibrationWizardViewBase : ReactiveUserControl<WorkProbeCalibrationWizardVm>
    {
        /// <summary>
        /// Adds no setup beyond what the base control does.
        /// </summary>
        public WorkProbeCalibrationWizardViewBase()
        {
        }
    }
}
