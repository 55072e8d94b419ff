/*
 * Three subscriptions held in cleanup_ run from construction until Dispose. One mirrors the task
 * state into MachinePoweredOn, one flips the watchdog output on a fixed period, and one keeps
 * Enabled current. Enabled is true only while the command service is Ready and every non-null
 * reset input reads true; with no inputs, only Ready counts. Execute sends power off at any time,
 * but power on only while Enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Bellefen.Core;
using Bellefen.Service;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Command;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Power
{
    /// <summary>
    /// Follows the control's task state for machine power, keeps the control's watchdog fed, and
    /// switches power on (emergency-stop reset, then on) or off on request. Power on is possible
    /// only while the command channel is ready and every reset input reads true.
    /// </summary>
    public class PowerResetController : ReactiveObject, IMachinePowerStatus, ICommandHandler<MachinePowerCommand>, IDisposable
    {
        /// <summary>
        /// One flip per period, so a full high-and-low cycle of the watchdog takes 500 ms.
        /// </summary>
        private const int WatchdogToggleMs = 250;

        private readonly TaskStatusTopic task_;
        private readonly ICommandService command_;
        private readonly IMachineOutput<bool> watchdog_;
        private readonly IReadOnlyList<IMachineInput<bool>> resetInputs_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private bool disposed_;

        public PowerResetController(StatusService status, ICommandService command, IMachineOutput<bool> watchdog, List<IMachineInput<bool>> resetInputs)
        {
            task_ = status?.TaskStatusTopic ?? throw new ArgumentNullException(nameof(status));
            command_ = command ?? throw new ArgumentNullException(nameof(command));
            watchdog_ = watchdog ?? throw new ArgumentNullException(nameof(watchdog));
            // A null list counts as empty, and null entries are dropped, so neither of them blocks
            // power on.
            resetInputs_ = (resetInputs ?? new List<IMachineInput<bool>>()).Where(x => x != null).ToList();

            // StartWith seeds the current state, so MachinePoweredOn is correct before the first
            // TaskStateChanged. Only TaskState.On counts as powered; EstopReset and Off both read
            // as off.
            Observable.FromEventPattern(h => task_.TaskStateChanged += h, h => task_.TaskStateChanged -= h)
                .Select(_ => task_.TaskState == TaskState.On)
                .StartWith(task_.TaskState == TaskState.On)
                .Subscribe(on => MachinePoweredOn = on)
                .DisposeWith(cleanup_);

            // Runs on Rx's default scheduler, not the dispatcher. Each tick writes the inverse of
            // the value last read from the output.
            Observable.Interval(TimeSpan.FromMilliseconds(WatchdogToggleMs))
                .Subscribe(_ => watchdog_.SetValue(!watchdog_.Value))
                .DisposeWith(cleanup_);

            // CombineLatest over no sources would never emit, so an empty list is replaced by a
            // constant true. Otherwise nothing is emitted until each input has produced a value;
            // for example, inputs reading true and false give false.
            var inputsReady = resetInputs_.Count == 0
                ? Observable.Return(true)
                : resetInputs_.Select(x => x.ValueObs).CombineLatest(values => values.All(v => v));
            // Publish(false) shares one upstream subscription, made at Connect, and gives each
            // subscriber of EnabledObs the latest value, which is false before anything arrives.
            var enabledObs = this.WhenAnyValue(x => x.command_.Ready)
                .CombineLatest(inputsReady, (ready, inputs) => ready && inputs)
                .Publish(false);
            EnabledObs = enabledObs;
            enabledObs.Subscribe(x => Enabled = x).DisposeWith(cleanup_);
            enabledObs.Connect().DisposeWith(cleanup_);
        }

        private bool machinePoweredOn_;
        public bool MachinePoweredOn
        {
            get => machinePoweredOn_;
            private set => this.RaiseAndSetIfChanged(ref machinePoweredOn_, value);
        }

        private bool enabled_;
        public bool Enabled
        {
            get => enabled_;
            private set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }

        public IObservable<bool> EnabledObs { get; }

        public void Execute(MachinePowerCommand command)
        {
            if (command == null)
            {
                return;
            }

            // Power off skips the Enabled check, so it is sent even when the channel is not ready
            // or a reset input reads false.
            if (!command.PowerOn)
            {
                command_.SendEmcTaskSetState(TaskState.Off);
                return;
            }

            // A power-on request while disabled is dropped without any error or feedback.
            if (!Enabled)
            {
                return;
            }

            // Power comes on in two steps: the emergency stop is reset first, then the machine is
            // switched on once the reset has completed.
            command_.SendEmcTaskSetState(TaskState.EstopReset, reset =>
            {
                // Any other status of the reset ends the sequence without sending On.
                if (reset.CommandStatus == CommandStatusType.Completed)
                {
                    command_.SendEmcTaskSetState(TaskState.On);
                }
            });
        }

        public void Dispose()
        {
            // After this, the watchdog stops toggling, and MachinePoweredOn and Enabled no longer
            // update.
            if (!disposed_)
            {
                cleanup_.Dispose();
                disposed_ = true;
            }
        }
    }
}
