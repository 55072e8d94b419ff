using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Dialog;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Stops a running program when the head breaks away, and tells the operator.
    /// </summary>
    public class HeadBreakawayMonitor : FaultStopMonitor
    {
        public HeadBreakawayMonitor(ISchedulerProvider schedulerProvider, IMachineInput<bool> headBreakaway, IAutoController autoController, IDialogService dialogService)
            : base(schedulerProvider, headBreakaway, autoController, dialogService, new DialogDescriptorOkMessageBox(
                "Head Breakaway", "The torch head broke away. The program was stopped.", "Free the head and reset the breakaway before running again.", "Alert", false))
        {
        }
    }
}
