/*
 * Turns parking commands into one G-code line and hands it to the MDI command handler. Enabled is
 * true only while the MDI handler is enabled and the homing provider reports every axis homed. The
 * constructor connects the combined stream at once, so Enabled tracks the sources even when
 * nothing subscribes to EnabledObs. Dispose drops that connection.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text;

namespace Solsarel.Cnc.Machine.Parking
{
    public class ParkingCommandHandler : ReactiveObject, ICommandHandler<MachineParkingCommand>, IDisposable
    {

        /// <summary>
        /// Handles disposal of the class.
        /// </summary>
        private bool disposed_;

        /// <summary>
        /// Holds the connection of the published enabled stream; once it is disposed, Enabled stops
        /// changing.
        /// </summary>
        private readonly IDisposable cleanup_;

        private readonly ISchedulerProvider schedulerProvider_;

        /// <summary>
        /// Used to show data on GUI.
        /// </summary>
        public IObservable<bool> EnabledObs { get; }

        /// <summary>
        /// Gets a value indicating whether the command is enabled.
        /// </summary>
        /// <remarks>
        /// To be enabled, we require that the MDI command handler
        /// must be enabled and that all axes must be homed.
        /// </remarks>
        public bool Enabled
        {
            get => enabled_;
            private set => this.RaiseAndSetIfChanged(ref enabled_, value);
        }

        private readonly ICommandHandler<MachineMdiCommand> mdiHandler_;
        private readonly IHomingStatusProvider homingStatus_;
        private readonly IEnumerable<MachineAxisConfig> axesConfigs_;

        private bool enabled_;

        public ParkingCommandHandler(
            ISchedulerProvider schedulerProvider,
            ICommandHandler<MachineMdiCommand> mdiHandler,
            IHomingStatusProvider homingStatus,
            IEnumerable<MachineAxisConfig> axesConfigs)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));

            // Initialise novals
            mdiHandler_ = mdiHandler ?? throw new ArgumentNullException(nameof(mdiHandler));
            homingStatus_ = homingStatus ?? throw new ArgumentNullException(nameof(homingStatus));
            axesConfigs_ = axesConfigs ?? throw new ArgumentNullException(nameof(axesConfigs));

            // CombineLatest stays silent until both sources have emitted, so StartWith supplies
            // the current combined state first. Because StartWith sits after DistinctUntilChanged,
            // that first value is not compared with the first combined one. Publish with an
            // initial value lets late subscribers to EnabledObs receive the latest value at once.
            // The initial value is read here, before Do has run, so it is false.
            var connable = mdiHandler_.EnabledObs.CombineLatest(
                    homingStatus_.AllAxesHomedObs,
                    (mdiok, homed) => mdiok && homed
                )
                .ObserveOn(schedulerProvider_.Immediate)
                .DistinctUntilChanged()
                .StartWith(mdiHandler_.Enabled && homingStatus_.AllAxesHomed)
                .Do(x => Enabled = x)
                .Publish(Enabled);

            EnabledObs = connable;

            var combDisp = new CompositeDisposable();
            // Connecting here starts the pipeline and its Do side effect straight away, instead of
            // waiting for a subscriber.
            combDisp.Add(connable.Connect());
            cleanup_ = combDisp;
        }

        public void Execute(MachineParkingCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            } // if

            // Axis words are appended to this fixed prefix, and the whole result goes out as a
            // single MDI line.
            StringBuilder sb = new StringBuilder();
            sb.Append("G11 P53");
            // Becomes true only when a single named axis was found; it decides whether W is added
            // as well.
            bool tip = false;
            // The comparison is exact and case-sensitive, matching the "All" entry the menu
            // creates.
            if (command.AxisCoordinate == "All")
            {
                foreach (var axis in axesConfigs_)
                {
                    if (!axis.AxisIsFaked)
                    {
                        // Each non-faked axis adds its configured coordinate with 0.0; with X, Y
                        // and Z configured the line is "G11 P53 X0.0 Y0.0 Z0.0".
                        sb.Append(" " + axis.Coordinate.Value + "0.0");
                    }
                }
            }
            else
            {
                // Matching ignores case, and faked axes are not excluded here. If no axis matches,
                // only "G11 P53" is sent.
                var axis = axesConfigs_.FirstOrDefault(
                    x => x.Coordinate.Value.Equals(command.AxisCoordinate, StringComparison.OrdinalIgnoreCase));
                if(axis != null)
                {
                    sb.Append(" " + axis.Coordinate.Value + "0.0");
                    tip = true;
                }
                // Parking any axis other than W also adds a configured, non-faked W axis: "X"
                // gives "G11 P53 X0.0 W0.0", and "W" alone gives "G11 P53 W0.0".
                if(tip && !command.AxisCoordinate.Equals("W", StringComparison.OrdinalIgnoreCase))
                {
                    var axisW = axesConfigs_.FirstOrDefault(
                        x => !x.AxisIsFaked
                        && x.Coordinate.Value.Equals("W", StringComparison.OrdinalIgnoreCase));
                    if(axisW != null)
                    {
                        sb.Append(" " + axisW.Coordinate.Value + "0.0");
                    }
                }
            }

            // The line is sent without consulting Enabled; the parking menu mirrors Enabled onto
            // its own Enabled state.
            mdiHandler_.Execute(new MachineMdiCommand(sb.ToString(), 120000, true, true));
        }

        #region IDisposble implementation

        /// <summary>
        /// Dispose method for 'proper' disposal.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        } // method

        /// <summary>
        /// Dispose method for proper disposal.
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            // Repeated calls return here, so the connection is disposed only once.
            if (disposed_)
            {
                return;
            } // if

            if (disposing)
            {
                cleanup_.Dispose();
            } // if

            disposed_ = true;
        } // method

        #endregion IDisposble implementation
    } // class
} // namespace
