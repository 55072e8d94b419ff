using System;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Tooling
{
    /// <summary>
    /// Handles manual tool change commands; the active and next tool numbers come from the
    /// controller.
    /// </summary>
    public interface IToolChangeController : ICommandHandler<MachineManualToolChangeCommand>
    {
        int ActiveAttachment { get; }

        IObservable<int> ActiveAttachmentObs { get; }

        int ActiveProcess { get; }

        int ActiveToolNumber { get; }

        IObservable<int> ActiveToolNumberObs { get; }

        int NewToolNumber { get; }

        IObservable<bool> ToolChangeRequested { get; }

        IObservable<bool> ToolPrepareRequested { get; }

        /// <summary>
        /// When true, manual tool changes are accepted without the operator pressing continue.
        /// </summary>
        bool AutomaticallyAcceptManualToolChange { get; }
    }

    /// <summary>
    /// Prepared answers a prepare request, and Changed answers a change request.
    /// </summary>
    public enum MachineToolChangeCommandResponse
    {
        Canceled,
        Prepared,
        Changed
    }
}
