using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Stops a running program when the spindle reports a fault, and tells the operator unless dialogs are blocked
    /// (they are until start-up has finished, or while another handler owns this cause).
    /// </summary>
    public class SpindleFaultMonitor : IDisposable
    {
        private readonly IAutoController autoController_;
        private readonly IDialogService dialogService_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        public SpindleFaultMonitor(ISchedulerProvider schedulerProvider, IMachineInput<bool> spindleError, IAutoController autoController, IDialogService dialogService)
        {
            if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
            if (spindleError == null) throw new ArgumentNullException(nameof(spindleError));
            autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            spindleError.ValueObs
                .DistinctUntilChanged()
                .Where(active => active)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(_ => OnFault())
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// Starts true, so nothing is shown until something sets this to false.
        /// </summary>
        public bool DialogBlocked { get; set; } = true;

        private void OnFault()
        {
            if (autoController_.StopEnabled)
            {
                autoController_.SendStop();
            }

            if (DialogBlocked)
            {
                return;
            }

            // Blocked while the dialog is open, so a repeated fault does not stack dialogs.
            DialogBlocked = true;
            dialogService_.ShowMessageDialog(new DialogDescriptorOkMessageBox(
                "Spindle Fault", "The spindle reported a fault. The program was stopped.", "Check the spindle drive before running again.", "Alert", false));
            DialogBlocked = false;
        }

        public void Dispose()
        {
            cleanup_.Dispose();
        }
    }
}
