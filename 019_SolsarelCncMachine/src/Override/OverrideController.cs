/*
 * Tracks and sets the machine's rapid, feed and spindle override factors. Readiness of the config
 * topic, the motion topic and the command service combine into Enabled, and when that becomes true
 * the feed and spindle maxima are copied from the config. Motion topic events drive the feed and
 * spindle enabled flags, each ANDed with Enabled. Execute caps a requested factor, skips it when
 * it matches the current value within tolerance, and otherwise sends it through the command
 * service and stores it, which reaches subscribers through the published streams. Every stream is
 * connected in the constructor and released by Dispose.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using Bellefen.Core;
using Bellefen.Service;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Override
{
    public class OverrideController :
        ReactiveObject,
        IOverrideStatus,
        ICommandHandler<MachineOverrideCommand>,
        IDisposable
    {
        private readonly MachineConfigTopic configTopic_;
        private readonly MotionStatusTopic motionTopic_;
        private readonly ICommandService commandService_;
        private readonly IDisposable cleanup_;
        private bool disposed_;
        private bool enabled_;

        public OverrideController(
            MachineConfigTopic configTopic,
            MotionStatusTopic motionTopic,
            ICommandService commandService)
        {
            configTopic_ = configTopic ?? throw new ArgumentNullException("configTopic");
            motionTopic_ = motionTopic ?? throw new ArgumentNullException("motionTopic");
            commandService_ = commandService ?? throw new ArgumentNullException("commandService");

            /* enabled controls whether override data/commands are relevant */
            var enabled = this.WhenAnyValue(
                    x => x.configTopic_.Ready,
                    x => x.motionTopic_.Ready,
                    x => x.commandService_.Ready,
                    (cfg, mtn, cmd) => cfg && mtn && cmd)
                .ObserveOn(Scheduler.Immediate)
                .DistinctUntilChanged()
                .StartWith(false)
                .Do(rdy =>
                {
                    // The chain is true only when all three Ready flags are true; StartWith(false)
                    // sets Enabled false first, and Publish(Enabled) keeps the latest value so
                    // late subscribers get it at once.
                    Enabled = rdy;
                    if (rdy)
                    {
                        // Maxima are copied only when readiness becomes true and keep their
                        // default of 1 until then.
                        MaxFeedOverride = configTopic_.MaxFeedOverride;
                        MaxSpindleOverride = configTopic_.MaxSpindleOverride;
                    }
                })
                .Publish(Enabled);
            // Both the view model and the feed and spindle chains below subscribe to this one
            // connected stream, so the Do side effects run once per value.
            EnabledObs = enabled;

            /* retrieve current motion config values, which we care about (convert opaque event type) */
            var motionEvents = Observable
                .Merge(
                    Observable.FromEventPattern(
                        h => motionTopic.OverrideStatusChanged += h,
                        h => motionTopic.OverrideStatusChanged -= h),
                    Observable.FromEventPattern(
                        h => motionTopic.MotionDynamicConfigStatusChanged += h,
                        h => motionTopic.MotionDynamicConfigStatusChanged -= h))
                .ObserveOn(Scheduler.Immediate)
                .Publish();
            // Both motion event types share one connected stream and each event reads the flag
            // again; CombineLatest with enabled means a flag that is on while the machine is not
            // ready still gives false.
            var feedOverrideEnabled = motionEvents
                .Select(_ => motionTopic.FeedOverrideEnabled)
                .StartWith(motionTopic.FeedOverrideEnabled)
                .CombineLatest(enabled, (feedOn, cmd) => feedOn && cmd)
                .ObserveOn(Scheduler.Immediate)
                .Do(x => FeedOverrideEnabled = x)
                .Publish(FeedOverrideEnabled);
            FeedOverrideEnabledObs = feedOverrideEnabled;
            // WhenAnyValue emits the current FeedOverride and then each change made by Execute;
            // Publish keeps the latest for new subscribers.
            var feed = this
                .WhenAnyValue(x => x.FeedOverride)
                .ObserveOn(Scheduler.Immediate)
                .Publish(FeedOverride);
            FeedOverrideObs = feed;
            // Same as the feed chain, using the spindle flag.
            var spindleOverrideEnabled = motionEvents
                .Select(_ => motionTopic.SpindleOverrideEnabled)
                .StartWith(motionTopic.SpindleOverrideEnabled)
                .CombineLatest(enabled, (spindleOn, cmd) => spindleOn && cmd)
                .ObserveOn(Scheduler.Immediate)
                .Do(x => SpindleOverrideEnabled = x)
                .Publish(SpindleOverrideEnabled);
            SpindleOverrideEnabledObs = spindleOverrideEnabled;
            var spindle = this
                .WhenAnyValue(x => x.SpindleOverride)
                .ObserveOn(Scheduler.Immediate)
                .Publish(SpindleOverride);
            SpindleOverrideObs = spindle;

            // Rapid has no enable chain; only its value is published.
            var rapid = this
                .WhenAnyValue(x => x.RapidOverride)
                .ObserveOn(Scheduler.Immediate)
                .Publish(RapidOverride);
            RapidOverrideObs = rapid;

            // Connecting at once starts every chain, so the Do side effects update Enabled and the
            // flags even with no outside subscriber; disposing this composite detaches them all.
            var disposables = new CompositeDisposable();
            disposables.Add(enabled.Connect());
            disposables.Add(motionEvents.Connect());
            disposables.Add(feedOverrideEnabled.Connect());
            disposables.Add(spindleOverrideEnabled.Connect());
            disposables.Add(feed.Connect());
            disposables.Add(spindle.Connect());
            disposables.Add(rapid.Connect());
            cleanup_ = disposables;
        }

        /* overridable: rapid, feed, spindle. only value. */

        private double rapidOverride_ = 1;
        /// <summary>
        /// Changed only by Execute, through RaiseAndSetIfChanged, which feeds RapidOverrideObs.
        /// </summary>
        public double RapidOverride
        {
            get { return rapidOverride_; }
            private set { this.RaiseAndSetIfChanged(ref rapidOverride_, value); }
        }
        public IObservable<double> RapidOverrideObs { get; private set; }

        private double feedOverride_ = 1;
        public double FeedOverride
        {
            get { return feedOverride_; }
            private set { this.RaiseAndSetIfChanged(ref feedOverride_, value); }
        }
        /// <summary>
        /// Stays 1 until readiness becomes true and the config value is copied in.
        /// </summary>
        public double MaxFeedOverride { get; private set; } = 1;
        /// <summary>
        /// Replaced by the combined feed chain as soon as it connects in the constructor.
        /// </summary>
        public bool FeedOverrideEnabled { get; private set; } = true;
        public IObservable<double> FeedOverrideObs { get; private set; }
        public IObservable<bool> FeedOverrideEnabledObs { get; private set; }

        private double spindleOverride_ = 1;
        public double SpindleOverride
        {
            get { return spindleOverride_; }
            private set { this.RaiseAndSetIfChanged(ref spindleOverride_, value); }
        }
        public double MaxSpindleOverride { get; private set; } = 1;
        public bool SpindleOverrideEnabled { get; private set; } = true;
        public IObservable<double> SpindleOverrideObs { get; private set; }
        public IObservable<bool> SpindleOverrideEnabledObs { get; private set; }

        public bool Enabled
        {
            get { return enabled_; }
            private set { this.RaiseAndSetIfChanged(ref enabled_, value); }
        }
        public IObservable<bool> EnabledObs { get; }

        /// <summary>
        /// Passed to IsEqual when Execute compares a request with the current value to skip
        /// unchanged overrides.
        /// </summary>
        private static readonly double OVERRIDE_SCALED_VARIANCE = Math.Pow(10, 3);

        public void Execute(MachineOverrideCommand command)
        {
            // A null command does nothing.
            if (command == null)
            {
                return;
            }

            switch (command.OverrideType)
            {
                case MachineOverrideType.Feed:

                    var feedOver = command.OverrideValue;
                    // The cap applies only from above: with MaxFeedOverride 1.2 a request of 1.5
                    // is sent as 1.2.
                    if (feedOver > MaxFeedOverride)
                    {
                        feedOver = MaxFeedOverride;
                    }

                    // Because of this early break, a command that changes only Enable sends
                    // nothing.
                    if (feedOver.IsEqual(FeedOverride, OVERRIDE_SCALED_VARIANCE))
                    {
                        break;
                    }

                    // The value is sent before it is stored, so FeedOverrideObs emits after the
                    // send call returns.
                    commandService_.SendEmcTrajSetFeedOverride(feedOver);
                    FeedOverride = feedOver;

                    // Enable is compared with FeedOverrideEnabled as last set from motion events
                    // and readiness; this method does not update that flag itself.
                    if (command.Enable != FeedOverrideEnabled)
                    {
                        commandService_.SendEmcTrajSetFeedOverrideEnabled(command.Enable);
                    }
                    break;

                case MachineOverrideType.Rapid:

                    var rapidOver = command.OverrideValue;
                    // Rapid is capped at a fixed 1.0 rather than a config maximum, and the Enable
                    // field is not used.
                    if (rapidOver > 1.0)
                    {
                        rapidOver = 1.0;
                    }

                    if (rapidOver.IsEqual(RapidOverride, OVERRIDE_SCALED_VARIANCE))
                    {
                        break;
                    }

                    commandService_.SendEmcSetRapidOverride(rapidOver);
                    RapidOverride = rapidOver;
                    break;

                case MachineOverrideType.SpindleSpeed:

                    var spindleOver = command.OverrideValue;
                    // Same steps as feed, capped by MaxSpindleOverride.
                    if (spindleOver > MaxSpindleOverride)
                    {
                        spindleOver = MaxSpindleOverride;
                    }

                    if (spindleOver.IsEqual(SpindleOverride, OVERRIDE_SCALED_VARIANCE))
                    {
                        break;
                    }

                    commandService_.SendEmcTrajSetSpindleOverride(spindleOver);
                    SpindleOverride = spindleOver;

                    if (command.Enable != SpindleOverrideEnabled)
                    {
                        commandService_.SendEmcTrajSetSpindleOverrideEnable(command.Enable);
                    }
                    break;
                // Any other override type is ignored.
                default:
                    break;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// disposed_ makes repeated calls harmless; only the stream connections are released, not
        /// the injected topics or service.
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
    }
}
