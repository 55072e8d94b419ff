/*
 * Immutable request for EthercatUpdater that pairs a master command type with a flag making
 * Execute hand the work to a background task.
 */
namespace ControlUpdateTool.Control
{
    public class EthercatMasterCommand
    {
        public EthercatMasterCommandType CommandType { get; }
        public bool ExecuteAsync { get; }

        public EthercatMasterCommand(EthercatMasterCommandType commandType, bool executeAsync)
        {
            CommandType = commandType;
            ExecuteAsync = executeAsync;
        }
    }
}
