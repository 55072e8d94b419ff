using Solsarel.Cnc.Machine.Launching.Gui;
using Solsarel.Core.Command;
using System.Reactive.Linq;

namespace Solsarel.Mint.Diagnostics {
    /// <summary>
    /// No-op flash editor handler used by the diagnostics shim. Sets NewConfig to null
    /// without showing any UI.
    /// </summary>
    internal sealed class ShimMachineFlashEditHandler : ICommandHandler<MachineFlashEditCommand> {

        /// <summary>
        /// Always reports disabled, both as a one-shot observable value and as a property, so
        /// anything bound to this command stays off.
        /// </summary>
        public System.IObservable<bool> EnabledObs { get { return Observable.Return<bool>(false); } }
        public bool Enabled { get { return false; } }

        /// <summary>
        /// A null command is ignored; otherwise the result is cleared so callers see no new
        /// configuration.
        /// </summary>
        public void Execute(MachineFlashEditCommand command) {
            if (command != null) {
                command.NewConfig = null;
            }
        }
    }
}
