/*
 * Decides synchronously, through dialogs, whether a program may start. A null program is refused
 * and a program without plasma passes. An active torch breakaway shows an error and refuses. An
 * active override or missing consumables opens a yes/no dialog with a checklist view model, and
 * the run proceeds only on Yes.
 */
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Tech.Plasma;

namespace Solsarel.Cnc.Plasma.Gui
{
    public class PlasmaPreRunHandler : IPreRunHandler
    {
        public PlasmaPreRunHandler(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IDialogService dialogService, 
            IPlasmaTechSelectionProvider consumableProvider, IMachineInputOverridable<bool> torchBreak)
        {
            dialogService_ = dialogService ?? throw new System.ArgumentNullException(nameof(dialogService));
            schedulerProvider_ = schedulerProvider ?? throw new System.ArgumentNullException(nameof(schedulerProvider));
            translator_ = translator ?? throw new System.ArgumentNullException(nameof(translator));
            consumableProvider_ = consumableProvider ?? throw new System.ArgumentNullException(nameof(consumableProvider));
            // May be null, in which case torch breakaway is not checked.
            torchBreak_ = torchBreak;
        }

        public bool CheckBeforeRun(NcProgram program)
        {
            if (program == null) return false;
            if (!program.ProgramHasPlasma) return true;

            bool torchBreakReady = true;
            if(torchBreak_ != null)
            {
                if(torchBreak_.Value == true)
                {
                    // The error dialog is informational; the run is refused whatever the user
                    // clicks.
                    dialogService_.ShowMessageDialog(new DialogDescriptorOkMessageBox("Error", "Torch breakaway active.", "Reset the torch before running.", "Error", false));
                    return false;
                }
                // An override does not block outright; it only requires confirmation below.
                if (torchBreak_.OverrideActive == true)
                    torchBreakReady = false;
            }

            bool halConsumableReady = true;
            // Same 0.01 feed threshold as the pre-run check, but the program is not scanned for
            // technology references, so missing consumables always ask for confirmation.
            if (consumableProvider_.TechSelection == null
                || consumableProvider_.TechSelection.ActiveCutSetting == null
                || consumableProvider_.TechSelection.ActiveCutSetting.CutFeed <= 0.01)
            {
                halConsumableReady = false;
            }

            if (!torchBreakReady || !halConsumableReady)
            {
                // The check boxes show which conditions hold. For example, an active override with
                // a valid cut setting gives the torch box unchecked and the consumables box
                // checked.
                PlasmaPreRunHandlerVm preRunVm = new PlasmaPreRunHandlerVm(schedulerProvider_, translator_);
                preRunVm.TorchBreakReadyVm.IsChecked = torchBreakReady;
                preRunVm.HalConsumablesReadyVm.IsChecked = halConsumableReady;
                var result = dialogService_.ShowMessageDialog(new DialogDescriptorYesNoVmBox("Preconditions not satisfied", preRunVm, false));
                // Any result other than Yes, including closing the dialog, refuses the run.
                if (result.Result != DialogResult.Yes)
                    return false;
            }

            return true;
        }

        private readonly IDialogService dialogService_;
        private readonly IPlasmaTechSelectionProvider consumableProvider_;
        private readonly IMachineInputOverridable<bool> torchBreak_;
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly ITranslationProvider translator_;
    }
}
