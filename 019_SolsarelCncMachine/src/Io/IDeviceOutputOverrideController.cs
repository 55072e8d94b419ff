using System.Collections.Generic;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Io
{
    /// <summary>
    /// Executes machine-specific maintenance override commands. Views/view models request behavior via commands only.
    /// </summary>
    public interface IDeviceOutputOverrideController : ICommandHandler<MachineDeviceOutputOverrideCommand>
    {
        IReadOnlyList<DeviceOutputOverrideBinding> OverrideChannels { get; }

        /// <summary>
        /// Follows the Try pattern: it returns false when no override channel has that name, and
        /// binding is not to be used then.
        /// </summary>
        bool TryGetOverride(string channelName, out DeviceOutputOverrideBinding binding);
    }
}
