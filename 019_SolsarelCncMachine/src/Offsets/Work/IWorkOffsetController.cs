using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Offsets.Work
{
    /// <summary>
    /// The work offsets (G54 to G59.3) of the machine, read and written through work offset
    /// commands.
    /// </summary>
    public interface IWorkOffsetController : IIndexedOffsetProvider<WorkOffset>, ICommandHandler<MachineWorkOffsetCommand>
    {
    }
}
