/*
 * View model for one axis's mouse jog buttons. The positive and negative commands send a jog at a
 * fraction of the axis's maximum jog velocity. Stop ends a continuous jog and leaves incremental
 * jogs running. A press command can run only while the axis allows that direction and no other jog
 * input owns the axis, meaning ActiveJogInput is null or this instance. Can-execute changes are
 * delivered on the dispatcher scheduler.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Reactive;

namespace Solsarel.Cnc.Machine.Jogging.Gui
{
    public class MouseAxisJogVm
        : ReactiveObject
        , System.IDisposable
    {
        private bool disposed_;
        private readonly AxisJogController axis_;
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly IDisposable cleanup_;

        /// <summary>
        /// A fraction, not a percent: 1.0 means full MaxJogVelocity; MouseJogVm sets it from the
        /// selected feed.
        /// </summary>
        public double ActiveFeedPercentage { get; set; } = 1.0;

        public ReactiveCommand<Unit, Unit> JogPositiveCommand { get; }
        public ReactiveCommand<Unit, Unit> JogNegativeCommand { get; }
        public ReactiveCommand<Unit, Unit> JogStopCommand { get; }

        public int AxisIndex
        {
            get
            {
                return axis_.AxisIndex;
            }
        }

        public string AxisCoordinate
        {
            get
            {
                return axis_.AxisCoordinate;
            }
        }

        /// <summary>
        /// Button labels, e.g. coordinate "X" gives "X+" and "X-".
        /// </summary>
        public string AxisPositiveJogContent
        {
            get
            {
                return AxisCoordinate + "+";
            }
        }

        public string AxisNegativeJogContent
        {
            get
            {
                return AxisCoordinate + "-";
            }
        }

        public MouseAxisJogVm(AxisJogController axis, ISchedulerProvider schedulerProvider)
        {
            axis_ = axis ?? throw new ArgumentNullException(nameof(axis));
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));

            // True when no input holds the jog or this instance does, so two jog sources cannot
            // drive one axis at once.
            var bothAllowJog = this.WhenAnyValue(x => x.axis_.ActiveJogInput)
                                .Select((active) => (active == null) || (active == this));

            var positiveCanExecute = axis_.PositiveJogEnabled.CombineLatest(bothAllowJog, (en, activeIsMe) => en && activeIsMe)
                                        .ObserveOn(schedulerProvider_.Dispatcher);
            // The argument is moveNegative, so false here means a positive jog.
            JogPositiveCommand = ReactiveCommand.Create(() => { MousePressed(false); }, positiveCanExecute);

            var negativeCanExecute = axis_.NegativeJogEnabled.CombineLatest(bothAllowJog, (en, activeIsMe) => en && activeIsMe)
                                        .ObserveOn(schedulerProvider_.Dispatcher);
            JogNegativeCommand = ReactiveCommand.Create(() => { MousePressed(true); }, negativeCanExecute);

            // No can-execute condition, so a release always reaches the axis even if the press
            // commands have become disabled.
            JogStopCommand = ReactiveCommand.Create(() => { MouseReleased(); });

            cleanup_ = new CompositeDisposable();
        }

        private void MousePressed(bool moveNegative)
        {
            // Example: 0.25 feed with MaxJogVelocity 2000 gives 500, or -500 for the negative
            // button.
            var jogVel = ActiveFeedPercentage * axis_.MaxJogVelocity;
            if (moveNegative)
            {
                jogVel *= -1.0;
            }
            // Passes this instance as the source, so it can become ActiveJogInput; the flag is
            // true for positive moves.
            axis_.Execute(new MachineAxisJogCommand(this, !moveNegative, jogVel));

        }

        private void MouseReleased()
        {
            // Incremental jogs are left to finish their step; only other jog states are aborted on
            // release.
            if ((axis_.JogState != AxisJogState.NegativeIncremental) && (axis_.JogState != AxisJogState.PositiveIncremental))
            {
                axis_.AbortJog();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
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
