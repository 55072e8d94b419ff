/*
 * Exposes one axis's homing availability and homed flag as bindable properties and as observables,
 * and passes homing commands on to a shared group handler. The constructor builds two published
 * streams and connects them at once, so the properties follow their sources even with no
 * subscribers. The first stream joins the group's enabled signal with the axis's CanHome. The
 * second derives Homed from the axis State. Disposing drops both connections, after which the
 * properties stop updating.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Solsarel.Cnc.Machine.Homing
{
    public class AxisHomingCommandHandler : ReactiveObject, ICommandHandler<MachineHomingCommand>, IDisposable
    {
        bool disposed_ = false;
        /// <summary>
        /// Holds both Connect subscriptions, and disposing it is what detaches the Enabled and
        /// Homed properties from their sources.
        /// </summary>
        IDisposable cleanup_;
        AxisHomingStatus axisStatus_;
        ISchedulerProvider schedulerProvider_;
        ICommandHandler<MachineHomingCommand> groupCommandHandler_;
        private bool homed_;
        private bool enabled_;

        public IObservable<bool> EnabledObs { get; }
        public int AxisIndex => axisStatus_.Index;
        public string Coordinate => axisStatus_.Coordinate;
        public bool Homed { get => homed_; private set => this.RaiseAndSetIfChanged(ref homed_, value); }
        public IObservable<bool> HomedObs { get; }
        public bool Enabled { get => enabled_; private set => this.RaiseAndSetIfChanged(ref enabled_, value); }

        public AxisHomingCommandHandler(ISchedulerProvider schedulerProvider, AxisHomingStatus axisStatus, ICommandHandler<MachineHomingCommand> groupCommandHandler)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            axisStatus_ = axisStatus ?? throw new ArgumentNullException(nameof(axisStatus));
            groupCommandHandler_ = groupCommandHandler ?? throw new ArgumentNullException(nameof(groupCommandHandler));

            var axisCanHomeObs = this.WhenAnyValue(x => x.axisStatus_.CanHome);

            // A negative axis index ignores CanHome and follows the group alone; otherwise both
            // must be true. For example, group true and CanHome false gives false for index 2 but
            // true for index -1. StartWith applies the same rule to current values, so a first
            // value exists immediately.
            IConnectableObservable<bool> enabledObs = groupCommandHandler_.EnabledObs.CombineLatest(axisCanHomeObs, (glb, axis) => axisStatus_.Index >= 0 ? axis & glb : glb)
                .ObserveOn(schedulerProvider_.Immediate)
                .DistinctUntilChanged()
                .StartWith(axisStatus_.Index >= 0 ? axisStatus_.CanHome && groupCommandHandler_.Enabled : groupCommandHandler_.Enabled)
                .Do(x => Enabled = x)
                .Publish(Enabled);
            EnabledObs = enabledObs;

            // Reduces the three-way State to a bool, so Homing and Unhomed both read as not homed.
            IConnectableObservable<bool> homedObs = this.WhenAnyValue(x => x.axisStatus_.State)
                .Select(x => x == HomingState.Homed)
                .ObserveOn(schedulerProvider_.Immediate)
                .DistinctUntilChanged()
                .StartWith(axisStatus_.State == HomingState.Homed)
                .Do(x => Homed = x)
                .Publish(Homed);
            HomedObs = homedObs;

            CompositeDisposable cleanup = new CompositeDisposable();

            // Connecting here, not on first subscription, runs the Do side effects right away so
            // Enabled and Homed hold real values from construction.
            cleanup.Add(enabledObs.Connect());
            cleanup.Add(homedObs.Connect());
            cleanup_ = cleanup;
        }

        public void Execute(MachineHomingCommand command)
        {
            groupCommandHandler_.Execute(command);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag turns repeated Dispose calls into no-ops; with disposing false only the
            // flag is set.
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
