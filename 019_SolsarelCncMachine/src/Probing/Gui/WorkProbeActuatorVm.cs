/*
 * Builds a drill actuator row for the probe's output. The base receives the output's value stream,
 * a reader for its current value and the "Down"/"Up" labels. This class additionally mirrors the
 * output into IsDown, which starts from the value read at construction and is then updated on the
 * dispatcher, so bindings see each change on the UI thread.
 */
using System;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Attachments.Gui;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui
{
    /// <summary>
    /// Operator row that lowers (forces on) or raises (releases) the work probe's actuation output;
    /// IsDown follows the output as the controller reports it.
    /// </summary>
    public class WorkProbeActuatorVm : DrillActuatorRowVm
    {
        private readonly IDisposable isDownSubscription_;
        private bool isDown_;

        public WorkProbeActuatorVm(
            ISchedulerProvider schedulerProvider,
            DeviceOutputOverrideBinding binding,
            ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler)
            : base(schedulerProvider,
                binding?.DisplayName ?? throw new ArgumentNullException(nameof(binding)),
                binding,
                commandHandler,
                binding.Output.ValueObs,
                () => binding.Output.Value,
                "Down",
                "Up")
        {
            isDown_ = binding.Output.Value;
            isDownSubscription_ = binding.Output.ValueObs
                .ObserveOn(schedulerProvider.Dispatcher)
                .Subscribe(down => IsDown = down);
        }

        public bool IsDown
        {
            get => isDown_;
            private set => this.RaiseAndSetIfChanged(ref isDown_, value);
        }

        /// <summary>
        /// Only the IsDown subscription is owned here; everything else is left to the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                isDownSubscription_.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
