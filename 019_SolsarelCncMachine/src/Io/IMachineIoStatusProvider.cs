using System.Collections.Generic;

namespace Solsarel.Cnc.Machine.Io
{
    public interface IMachineIoStatusProvider
    {
        /// <summary>
        /// False until the channel state has come from the controller, so values read before then
        /// are not current.
        /// </summary>
        bool Synced { get; }

        IReadOnlyList<MachineIoStatusBinding> Channels { get; }


        IReadOnlyList<MachineIoStatusBinding> Inputs { get; }

        IReadOnlyList<MachineIoStatusBinding> Outputs { get; }
    }
}
