using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Stops a running program when the spindle reports a fault, and tells the operator.
    /// </summary>
    public class SpindleFaultMonitor : FaultStopMonitor
    {
        public SpindleFaultMonitor(ISchedulerProvider schedulerProvider, IMachineInput<bool> spindleError, IAutoController autoController, IDialogService dialogService)
            : base(schedulerProvider, spindleError, autoController, dialogService, new DialogDescriptorOkMessageBox(
                "Spindle Fault", "The spindle reported a fault. The program was stopped.", "Check the spindle drive before running again.", "Alert", false))
        {
        }
    }
}
