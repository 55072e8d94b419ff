/*
 * Gives a ReactiveUI user control a fixed view model type, ProbeAxisAlignmentWizardVm, for other
 * views to build on.
 */
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    /// <summary>
    /// Closing the generic makes the inherited ViewModel property typed as
    /// ProbeAxisAlignmentWizardVm.
    /// </summary>
    public class ProbeAxisAlignmentWizardViewBase : ReactiveUserControl<ProbeAxisAlignmentWizardVm>
    {
        #region Constructors

        public ProbeAxisAlignmentWizardViewBase()
        {

        }

        #endregion
    }
}
