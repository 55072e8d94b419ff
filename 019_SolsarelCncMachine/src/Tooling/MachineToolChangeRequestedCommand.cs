namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// A command from the machine to the tool change controller,
    /// that the tool should be changed to the new tool number.
    /// </summary>
    public class MachineToolChangeRequestedCommand
    {
        /// <summary>
        /// Gets a value indicating whether the tool change is virtual or actually on the machine.
        /// </summary>
        public bool IsVirtualChange { get; }

        /// <summary>
        /// Gets the new tool number to change to.
        /// </summary>
        public int NewToolNumber { get; }

        /// <summary>
        /// Neither property has a setter, so an instance made here always has IsVirtualChange false
        /// and NewToolNumber 0.
        /// </summary>
        public MachineToolChangeRequestedCommand() { }
    }
}
