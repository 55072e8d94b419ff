/*
 * Collects the issues of all added checks for one program and decides from them whether the run
 * may start. The dialog service is asked only when there is something to show. Checks are added
 * through AddCheck and run in that order on every call. Their combined issues feed one view model,
 * which either only informs (any error) or asks yes or no (warnings only).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Automatic.Gui;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Runs every added pre-run check on the program about to run. With no issue the run goes on;
    /// an error is shown and stops the run; warnings alone let the operator choose.
    /// </summary>
    public class PreRunCheckHandler : IPreRunHandler
    {
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly ITranslationProvider translator_;
        private readonly IDialogService dialogService_;
        private readonly List<IPreRunCheck> checks_ = new List<IPreRunCheck>();

        public PreRunCheckHandler(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IDialogService dialogService)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            translator_ = translator ?? throw new ArgumentNullException(nameof(translator));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public void AddCheck(IPreRunCheck check)
        {
            if (check == null) throw new ArgumentNullException(nameof(check));
            checks_.Add(check);
        }

        public bool CheckBeforeRun(NcProgram program)
        {
            // A check that returns null counts as having no issues. ToList runs every check once,
            // so lazy checks are fully enumerated before any decision, and an exception from a
            // check leaves this method.
            var issues = checks_.SelectMany(c => c.Check(program) ?? Enumerable.Empty<PreRunIssue>()).ToList();
            if (issues.Count == 0)
            {
                return true;
            }

            var vm = new PreRunChecksVm(schedulerProvider_, translator_, issues);
            // One error outweighs any number of warnings: the dialog only informs, and the run is
            // refused whatever the operator clicks.
            if (issues.Any(i => !i.IsWarning))
            {
                dialogService_.ShowMessageDialog(new DialogDescriptorOkVmBox(vm.Title, vm));
                return false;
            }

            // A null dialog result, or any answer but Yes, refuses the run.
            return dialogService_.ShowMessageDialog(new DialogDescriptorYesNoVmBox(vm.Title, vm))?.Result == DialogResult.Yes;
        }
    }
}
