/*
 * Links the plasma torch HAL pins to machine state, a duty-cycle monitor, status commands and a
 * flameout dialog. The constructor wires four subscriptions, each held in cleanup_ until Dispose.
 * The first enables manual torch firing only when all axes are homed, power is on and dry run is
 * off. The second recomputes the real torch state on any torch-on, arc-ok or dry-run change, then
 * feeds the monitor and reports transitions. The third clears the manual output on breakaway. The
 * fourth shows a dialog on flameout unless dialogs are blocked.
 */
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Monitoring;
using Solsarel.Core.Reactive;
using Solsarel.Tech.Plasma;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;

namespace Solsarel.Cnc.Plasma
{
    public class PlasmaTorchController : ReactiveObject, IPlasmaTorchController
    {
        #region Construction

        public PlasmaTorchController
        (
            ISchedulerProvider schedulerProvider,
            PlasmaTorchHalComponent halComponent, 
            IMachinePowerStatus power,
            IHomingStatusProvider homing,
            IMachineInput<bool> torchBreakAway,
            IDutyCycleMonitor dutyMonitor,
            ICommandHandler<PlasmaTorchStatusUpdateCommand> torchStatusHandler,
            IDialogService dialogService
        )
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            halComponent_ = halComponent ?? throw new ArgumentNullException(nameof(halComponent));
            power_ = power ?? throw new ArgumentNullException(nameof(power));
            homing_ = homing ?? throw new ArgumentNullException(nameof(homing));

            TorchBreakaway = torchBreakAway ?? throw new ArgumentNullException(nameof(torchBreakAway));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));

            // Unlike the other dependencies, the status handler may be null. In that case the
            // torch subscription skips status commands but still drives the duty-cycle monitor.
            torchStatusHandler_ = torchStatusHandler;

            dutyCycleMonitor_ = dutyMonitor ?? throw new ArgumentNullException(nameof(dutyMonitor));

            var machinePower = this.WhenAnyValue(x => x.power_.MachinePoweredOn);

            // CombineLatest emits only after all three sources have produced a value, so StartWith
            // supplies a first value built from the current homing and power state alone. Example:
            // homed true, power true and dry run false give true; dry run turning true then gives
            // false.
            homing.AllAxesHomedObs.CombineLatest
            (
                machinePower,
                DryRun.ValueObs,
                (homed, pwr, dryrun) => (homed && pwr && !dryrun)
            )
                .ObserveOn(schedulerProvider_.Immediate)
                .StartWith(homing_.AllAxesHomed && power_.MachinePoweredOn)
                .DistinctUntilChanged()
                .Subscribe
                (
                    en => ForceTorchOn.SetEnabled(en)
                )
                .DisposeWith(cleanup_);

            // Because the three streams are merged, any one pin change triggers a recompute from
            // the current Value of all three pins; the emitted value itself is ignored.
            TorchOn.ValueObs.Merge(ArcOk.ValueObs).Merge(DryRun.ValueObs)
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe
                (
                    _ =>
                    {
                        // The torch counts as on only when TorchOn is set, ArcOk is set and DryRun
                        // is clear. For example, TorchOn true with ArcOk false gives false.
                        bool torchOn = TorchOn.Value && !DryRun.Value && ArcOk.Value;
                        dutyCycleMonitor_.SetSignalValue(torchOn);

                        // torchMirror_ holds the last computed state and starts false, so a status
                        // command is sent only on a transition, and the first true sends one. The
                        // duty-cycle monitor still receives every recomputed value.
                        if((torchStatusHandler_ != null) && (torchMirror_ != torchOn))
                        {
                            torchStatusHandler_.Execute(new PlasmaTorchStatusUpdateCommand(DateTime.UtcNow, torchOn));
                        }

                        torchMirror_ = torchOn;
                    }
                )
                .DisposeWith(cleanup_);

            TorchBreakaway.ValueObs
                .ObserveOn(schedulerProvider_.Immediate)
                .Subscribe
                (
                    torchbreak =>
                    {
                        // Only a true breakaway acts. When it returns to false, ForceTorchOn stays
                        // cleared until it is set again.
                        if(torchbreak)
                        {
                            ForceTorchOn.SetValue(false);
                        }
                    }
                )
                .DisposeWith(cleanup_);

            Flameout.ValueObs
                .ObserveOn(schedulerProvider_.Dispatcher)
                .DistinctUntilChanged()
                .Subscribe
                (
                    flameout =>
                    {
                        // DialogBlocked is set while the dialog is shown and cleared once
                        // ShowMessageDialog returns, so another flameout that arrives meanwhile is
                        // skipped.
                        if(flameout && !DialogBlocked)
                        {
                            DialogBlocked = true;

                            dialogService_.ShowMessageDialog
                            (
                                new DialogDescriptorOkMessageBox
                                (
                                    "Torch Flameout",
                                    "Torch flameout",
                                    string.Empty,
                                    "Alert",
                                    false
                                )
                            );

                            DialogBlocked = false;
                        }
                    }
                )
                .DisposeWith(cleanup_);
        }
        #endregion

        #region Public Properties

        public IMachineInput<bool> TorchOn => halComponent_.TorchOn;
        public IMachineInput<bool> ArcOk => halComponent_.ArcOkay;
        public IMachineInput<bool> TorchBreakaway { get; private set; } 
        public IMachineOutput<bool> ForceTorchOn => halComponent_.ForceTorchOn;
        public IMachineOutput<bool> DryRun => halComponent_.DryRun;
        public IMachineInput<bool> Flameout => halComponent_.Flameout;
        public IObservable<double> DutyCycleObs => dutyCycleMonitor_.DutyCycleObs;
        public double DutyCycle => dutyCycleMonitor_.DutyCycle;

        /// <summary>
        /// Starts true, so no flameout dialog appears until something outside this class sets it to
        /// false. After a dialog has been shown it is left false.
        /// </summary>
        public bool DialogBlocked { get; set; } = true;
        #endregion

        #region Overrides

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed_ guards repeated calls, and disposing cleanup_ ends all four constructor
        /// subscriptions.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(!disposed_)
            {
                if(disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
        #endregion
        #endregion

        #region Private Members

        private void DutyCycleMonitor__DutyTickElapsed(object sender, EventArgs e)
        {
        }

        private readonly ISchedulerProvider schedulerProvider_;
        private readonly IMachinePowerStatus power_;
        private readonly IHomingStatusProvider homing_;
        private readonly PlasmaTorchHalComponent halComponent_;
        private readonly IDutyCycleMonitor dutyCycleMonitor_;
        private readonly IDialogService dialogService_;
        private readonly ICommandHandler<PlasmaTorchStatusUpdateCommand> torchStatusHandler_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private bool torchMirror_;
        private bool disposed_;
        #endregion
    }
}
