/*
 * Immutable request for a control operation: a required command type, plus an optional update
 * package, an optional replacement flash configuration and a flag for asynchronous execution.
 */
using Solsarel.Cnc.Machine.Launching;

namespace ControlUpdateTool.Control
{
    public class ControlCommand
    {
        public ControlCommandType CommandType { get; }
        public ControlFileDescriptor UpdatePackageDescriptor { get; }
        public bool ExecuteAsync { get; }
        public FlashMachineConfig NewConfig { get; }

        /// <summary>
        /// Only the type is required; the package and configuration default to null, and execution
        /// defaults to asynchronous.
        /// </summary>
        public ControlCommand(ControlCommandType commandType, ControlFileDescriptor updatePackageDescriptor = null, FlashMachineConfig flashMachineConfig = null, bool executeAsync = true)
        {
            CommandType = commandType;
            UpdatePackageDescriptor = updatePackageDescriptor;
            ExecuteAsync = executeAsync;
            NewConfig = flashMachineConfig;
        }
    }
}
