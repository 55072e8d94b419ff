using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Stops a running program when the head breaks away, and tells the operator unless dialogs are blocked
    /// (they are until start-up has finished, or while another handler owns this cause).
    /// </summary>
    public class HeadBreakawayMonitor : IDisposable
    {
        private readonly IAutoController autoController_;
        private readonly IDialogService dialogService_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();

        public HeadBreakawayMonitor(ISchedulerProvider schedulerProvider, IMachineInput<bool> headBreakaway, IAutoController autoController, IDialogService dialogService)
        {
            if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
            if (headBreakaway == null) throw new ArgumentNullException(nameof(headBreakaway));
            autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            headBreakaway.ValueObs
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
                "Head Breakaway", "The torch head broke away. The program was stopped.", "Free the head and reset the breakaway before running again.", "Alert", false));
            DialogBlocked = false;
        }

        public void Dispose()
        {
            cleanup_.Dispose();
        }
    }
}
