/*
 * Pushes the controller's current tool offsets into the NC interpreter when it handles an
 * NcInterpSyncCommand. It always reports itself enabled, and it ignores a null command or a null
 * interpreter.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Solsarel.Cnc.Nc;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Offsets.Tooling
{
    public class ToolOffsetInterpSynchronizer : ICommandHandler<NcInterpSyncCommand>
    {
        private readonly ToolOffsetController toolOffsetController_;

        public bool Enabled => true;
        public IObservable<bool> EnabledObs => Observable.Return(true);

        public ToolOffsetInterpSynchronizer(ToolOffsetController toolOffsetController)
        {
            toolOffsetController_ = toolOffsetController ?? throw new ArgumentNullException(nameof(toolOffsetController));
        }

        public void Execute(NcInterpSyncCommand command)
        {
            if ((command == null) || (command.Interp == null)) return;

            // Each offset is converted with GetInterpOffset, and all of them are handed over as
            // one sequence.
            var toolOffsets = toolOffsetController_.Offsets.Items.Select(x => x.GetInterpOffset());
            command.Interp.SetToolOffsets(toolOffsets);
        }
    }
}
