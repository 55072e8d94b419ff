using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Stops a running program when a fault input turns on, and tells the operator unless dialogs are blocked
    /// (they are until start-up has finished, or while another handler owns this cause).
    /// </summary>
    public abstract class FaultStopMonitor : IDisposable
    {
        private readonly IAutoController autoController_;
        private readonly IDialogService dialogService_;
        private readonly DialogDescriptorOkMessageBox message_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        protected FaultStopMonitor(ISchedulerProvider schedulerProvider, IMachineInput<bool> fault, IAutoController autoController, IDialogService dialogService,
            DialogDescriptorOkMessageBox message)
        {
            if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
            if (fault == null) throw new ArgumentNullException(nameof(fault));
            message_ = message;
            autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            fault.ValueObs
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
            dialogService_.ShowMessageDialog(message_);
            DialogBlocked = false;
        }

        public void Dispose()
        {
            cleanup_.Dispose();
        }
    }
}
