/*
 * Records the values of the HAL component's debug pins and the torch pins into a new log at a
 * fixed interval. Execute creates the log, sets LogEnabled and starts a timer subscription held in
 * sampling_. Each tick calls AddSample, which reads every pin and appends one sample. StopLog and
 * AddSample share sampleLock_, so once StopLog returns, no further sample is added. EnabledObs
 * publishes the inverse of LogEnabled to anything that decides whether a start is allowed.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Plasma
{
    /// <summary>
    /// Captures the height-control debug pins and the torch pins into a PlasmaThcDebugLog, one
    /// sample per interval, between a start command and StopLog. Starting is enabled only while no
    /// log is running; each start begins a new log.
    /// </summary>
    public class PlasmaThcDebugLogger : ReactiveObject, ICommandHandler<PlasmaThcDebugStartLogCommand>, IDisposable
    {
        #region Construction

        public PlasmaThcDebugLogger
        (
            ISchedulerProvider schedulerProvider,
            PlasmaThcDebugHalComponent thcHalComponent,
            PlasmaTorchHalComponent torchHalComponent
        )
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            thcHalComponent_ = thcHalComponent ?? throw new ArgumentNullException(nameof(thcHalComponent));
            torchHalComponent_ = torchHalComponent ?? throw new ArgumentNullException(nameof(torchHalComponent));

            // WhenAnyValue fires on every LogEnabled change, and the Select reads Enabled.
            // DistinctUntilChanged drops repeated values. Publish(Enabled) gives each new
            // subscriber the current value at once. Without the Connect below, nothing would reach
            // subscribers; the connection lasts until Dispose.
            var enabledPublish = this.WhenAnyValue(x => x.LogEnabled)
                .Select(_ => Enabled)
                .DistinctUntilChanged()
                .Publish(Enabled);
            EnabledObs = enabledPublish;
            cleanup_.Add(enabledPublish.Connect());
            // Putting sampling_ into cleanup_ means Dispose also ends a running sampling
            // subscription.
            cleanup_.Add(sampling_);
        }
        #endregion

        #region Public Properties

        public bool LogEnabled
        {
            get => logEnabled_;
            private set => this.RaiseAndSetIfChanged(ref logEnabled_, value);
        }

        /// <summary>
        /// The log being captured, or the last one captured; null before the first start.
        /// </summary>
        public PlasmaThcDebugLog Log { get; private set; }

        public bool Enabled => !LogEnabled;

        public IObservable<bool> EnabledObs { get; }
        #endregion

        #region ICommandHandler<PlasmaThcDebugStartLogCommand>

        public void Execute(PlasmaThcDebugStartLogCommand command)
        {
            // A start while a log is running is ignored, and the running log continues unchanged.
            if (command == null || LogEnabled)
            {
                return;
            }

            // The interval is clamped to at least 1 ms: a requested 0 or -5 gives 1 ms, while 50
            // stays 50. The log records the clamped value.
            var interval = TimeSpan.FromMilliseconds(Math.Max(1, command.SampleIntervalMs));
            Log = new PlasmaThcDebugLog
            {
                StartTime = DateTime.UtcNow,
                SampleIntervalMs = (int)interval.TotalMilliseconds,
            };
            LogEnabled = true;
            // The log is captured in a local so that each tick passes the log it was started for;
            // AddSample compares it with Log.
            var log = Log;
            // Assigning to the SerialDisposable disposes any earlier subscription.
            // Observable.Interval first fires one interval after the start, so no sample is taken
            // at StartTime.
            sampling_.Disposable = Observable.Interval(interval, schedulerProvider_.Default)
                .Subscribe(_ => AddSample(log));
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Ends sampling; the log keeps what was captured.
        /// </summary>
        public void StopLog()
        {
            // Setting the subscription to null disposes it, but a tick that is already running can
            // still reach AddSample.
            sampling_.Disposable = null;
            lock (sampleLock_)
            {
                // Clearing the flag under the lock waits for any AddSample in progress to finish.
                // A tick that comes afterwards sees LogEnabled as false and adds nothing.
                LogEnabled = false;
            }
        }
        #endregion

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A second call does nothing, because disposed_ is already set.
        /// </summary>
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
        #endregion

        #region Private Members

        /// <summary>
        /// Runs on the default scheduler's thread, not on the thread that called Execute or
        /// StopLog.
        /// </summary>
        private void AddSample(PlasmaThcDebugLog log)
        {
            lock (sampleLock_)
            {
                // This guard drops ticks that arrive after a stop, and ticks from a subscription
                // whose log has since been replaced by a newer start.
                if (!LogEnabled || log != Log)
                {
                    return;
                }

                // Each sample takes the UTC time and the current value of every pin when the tick
                // runs.
                log.Samples.Add(new PlasmaThcDebugLogSample
                {
                    Time = DateTime.UtcNow,
                    ThcCase = thcHalComponent_.ThcCase.Value,
                    ArcVoltage = thcHalComponent_.TorchVoltage.Value,
                    ArcVoltageSlope = thcHalComponent_.TorchVoltageSlope.Value,
                    PierceVoltage = thcHalComponent_.TorchPierceVoltage.Value,
                    RequestedArcVoltage = thcHalComponent_.TorchVoltageTarget.Value,
                    EdgeLockout = thcHalComponent_.ThcEdgeLock.Value,
                    ThcEnabled = thcHalComponent_.ThcEnabled.Value,
                    TorchOn = torchHalComponent_.TorchOn.Value,
                    ArcOk = torchHalComponent_.ArcOkay.Value,
                });
            }
        }

        private readonly ISchedulerProvider schedulerProvider_;
        private readonly PlasmaThcDebugHalComponent thcHalComponent_;
        private readonly PlasmaTorchHalComponent torchHalComponent_;
        private readonly SerialDisposable sampling_ = new SerialDisposable();
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private readonly object sampleLock_ = new object();
        /// <summary>
        /// LogEnabled writes through RaiseAndSetIfChanged, which sends the change notifications
        /// that EnabledObs is built from.
        /// </summary>
        private bool logEnabled_;
        private bool disposed_;
        #endregion
    }
}
