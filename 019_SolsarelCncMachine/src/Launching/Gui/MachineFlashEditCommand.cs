/*
 * Carries an existing flash config into the edit handler and the edited result back out. The
 * handler sets NewConfig to null when the dialog is not confirmed.
 */
namespace Solsarel.Cnc.Machine.Launching.Gui
{
    public class MachineFlashEditCommand
    {
        public FlashMachineConfig ExistingConfig { get; }
        public FlashMachineConfig NewConfig { get; set; }

        public MachineFlashEditCommand(FlashMachineConfig existingConfig)
        {
            ExistingConfig = existingConfig;
        }
    }
}
