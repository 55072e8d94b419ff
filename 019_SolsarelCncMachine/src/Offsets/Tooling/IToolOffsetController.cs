using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Offsets.Tooling
{
    /// <summary>
    /// The tool offsets (tool table) of the machine, read and written through tool offset
    /// commands.
    /// </summary>
    public interface IToolOffsetController : IIndexedOffsetProvider<ToolOffset>, ICommandHandler<MachineToolOffsetCommand>
    {
    }
}
