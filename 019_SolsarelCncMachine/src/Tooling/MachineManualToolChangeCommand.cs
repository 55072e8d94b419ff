namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// Notification that the user manually changed tools in the machine, and is now accepting
    /// changes (or not) to the tool change (command changed).
    /// </summary>
    public class MachineManualToolChangeCommand
    {
        /// <summary>
        /// Gets the response to the tool change.
        /// </summary>
        public MachineToolChangeCommandResponse Response { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MachineManualToolChangeCommand"/>
        /// class with the given response.
        /// </summary>
        /// <param name="response">The response to the manual tool change.</param>
        public MachineManualToolChangeCommand(MachineToolChangeCommandResponse response)
        {
            // The response is stored as given. No value is rejected here.
            Response = response;
        }
    }
}
