using System;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Stops the running program or MDI command through the automatic controller, while it allows
    /// a stop.
    /// </summary>
    public class MachineStopHandler : ICommandHandler<MachineStopCommand>
    {
        private readonly IAutoController autoController_;

        public MachineStopHandler(IAutoController autoController)
        {
            autoController_ = autoController ?? throw new ArgumentNullException(nameof(autoController));
        }

        public bool Enabled => autoController_.StopEnabled;

        public IObservable<bool> EnabledObs => autoController_.StopEnabledObs;

        public void Execute(MachineStopCommand command)
        {
            autoController_.SendStop();
        }
    }
}
