namespace Solsarel.Cnc.Machine.Homing
{
    public interface IHomingPrechecker
    {
        /// <summary>
        /// Returns false to block the homing command.
        /// </summary>
        bool VerifyCanHome(HomingController controller, MachineHomingCommand command);
    }
}
