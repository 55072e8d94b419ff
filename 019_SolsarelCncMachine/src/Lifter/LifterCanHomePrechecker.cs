using System;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Core.Dialog;

namespace Solsarel.Cnc.Machine.Lifter
{
    /// <summary>
    /// Asks the operator before an axis that carries an enabled lifter output is homed, since the
    /// lifter follows the axis position while it travels home.
    /// </summary>
    public class LifterCanHomePrechecker : IHomingPrechecker
    {
        private readonly IDialogService dialogService_;
        private readonly LifterController lifterController_;

        public LifterCanHomePrechecker(IDialogService dialogService, LifterController lifterController)
        {
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            lifterController_ = lifterController ?? throw new ArgumentNullException(nameof(lifterController));
        }

        public bool VerifyCanHome(HomingController controller, MachineHomingCommand command)
        {
            // Unhoming and axes without an enabled lifter go ahead without asking.
            if (command == null || !command.Home || !lifterController_.LifterOnAxis(command.AxisIndex))
            {
                return true;
            }

            var result = dialogService_.ShowMessageDialog(new DialogDescriptorYesNoMessageBox(
                "Lifter Enabled",
                "A lifter is enabled on this axis and follows it while it homes. Home anyway?",
                null, "Alert"));
            return result?.Result == DialogResult.Yes;
        }
    }
}
