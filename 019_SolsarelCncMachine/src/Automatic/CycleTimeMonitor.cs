/*
 * Derives a live cycle time and a last cycle time from the automatic controller's run state. A
 * run-state subscription sets or clears a start timestamp, and a one-second timer on the default
 * scheduler recomputes the live time from that timestamp while it is set. When a run ends, the
 * elapsed time is copied into both values, and the two observable properties expose them for
 * binding.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Reactive;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Times program runs: the cycle time counts up once a second while a program runs or is
    /// paused, and becomes the last cycle time when the run ends.
    /// </summary>
    public class CycleTimeMonitor : ReactiveObject, ICycleTimeProvider, IDisposable
    {
        /// <summary>
        /// Holds both subscriptions so that Dispose stops the timer and the state feed together.
        /// </summary>
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        /// <summary>
        /// Null between runs; the timer writes the live time only while this holds a value.
        /// </summary>
        private DateTime? startUtc_;

        public CycleTimeMonitor(ISchedulerProvider schedulerProvider, IAutoController autoController)
        {
            if (schedulerProvider == null) throw new ArgumentNullException(nameof(schedulerProvider));
            if (autoController == null) throw new ArgumentNullException(nameof(autoController));

            // Null states are skipped, and the immediate scheduler handles each state without
            // switching threads.
            autoController.ProgramRunStateObs
                .Where(x => x != null)
                .ObserveOn(schedulerProvider.Immediate)
                .Subscribe(x => OnRunState(x.CurrentState))
                .DisposeWith(cleanup_);

            // The timer ticks all the time but writes only during a run, so the live value lags by
            // at most about a second.
            Observable.Interval(TimeSpan.FromSeconds(1), schedulerProvider.Default)
                .Where(_ => startUtc_.HasValue)
                .Subscribe(_ => CycleTimeSeconds = (DateTime.UtcNow - startUtc_.Value).TotalSeconds)
                .DisposeWith(cleanup_);

            CycleTimeSecondsObs = this.WhenAnyValue(x => x.CycleTimeSeconds);
            LastCycleTimeSecondsObs = this.WhenAnyValue(x => x.LastCycleTimeSeconds);
        }

        public IObservable<double> CycleTimeSecondsObs { get; }

        public IObservable<double> LastCycleTimeSecondsObs { get; }

        private double cycleTimeSeconds_;
        public double CycleTimeSeconds
        {
            get => cycleTimeSeconds_;
            private set => this.RaiseAndSetIfChanged(ref cycleTimeSeconds_, value);
        }

        private double lastCycleTimeSeconds_;
        public double LastCycleTimeSeconds
        {
            get => lastCycleTimeSeconds_;
            private set => this.RaiseAndSetIfChanged(ref lastCycleTimeSeconds_, value);
        }

        private void OnRunState(AutoControlRunState state)
        {
            // Paused counts as active, so a pause does not end the cycle and its time keeps
            // counting.
            bool active = state == AutoControlRunState.Starting
                || state == AutoControlRunState.StartingRestart
                || state == AutoControlRunState.Running
                || state == AutoControlRunState.RunningRestart
                || state == AutoControlRunState.Paused;

            // Only transitions act here. Starting, then Running, then Paused all keep the first
            // start time, so the cycle is measured from Starting.
            if (active && !startUtc_.HasValue)
            {
                startUtc_ = DateTime.UtcNow;
                CycleTimeSeconds = 0;
            }
            else if (!active && startUtc_.HasValue)
            {
                // For example, a run that ends 125.5 s after it started leaves both values at
                // 125.5 until the next start resets the live value to 0.
                LastCycleTimeSeconds = (DateTime.UtcNow - startUtc_.Value).TotalSeconds;
                CycleTimeSeconds = LastCycleTimeSeconds;
                startUtc_ = null;
            }
        }

        public void Dispose()
        {
            cleanup_.Dispose();
        }
    }
}
