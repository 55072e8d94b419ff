/*
 * Combines abort-cause latch bits, an optional breakaway override input, communication services,
 * task state and EtherCAT masters into one health snapshot, published through a BehaviorSubject.
 * The constructor builds an initial snapshot, then subscribes to each source's change
 * notifications, plus a one-second timer when communication sources exist. Every trigger rebuilds
 * the whole snapshot from scratch under a lock. HealthObs drops republished snapshots that compare
 * equal, and RunBlockInput exposes the inverse of RunAllowed as a boolean machine input. Dispose
 * sets a flag that makes later publishes return early, then tears down every subscription and the
 * subject.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;
using Bellefen.Service;
using Bellefen.Service.Channels;

namespace Solsarel.Cnc.Machine.Automatic
{
    public sealed class MachineHealthProvider : IMachineHealthProvider, IDisposable
    {
        private readonly AbortCauseHalComponent component_;
        private readonly MachineAbortCauseLatchConfig config_;
        private readonly IMachineInputOverridable<bool> breakawayInput_;
        private readonly IReadOnlyList<MachineCommunicationHealthSource> communicationSources_;
        private readonly global::Bellefen.Core.TaskStatusTopic taskStatus_;
        private readonly EthercatDiagnosticsHalComponent ethercat_;
        private readonly BehaviorSubject<MachineHealthSnapshot> health_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        /// <summary>
        /// Serializes PublishSnapshot, because the Interval timer and the various event sources can
        /// fire on different threads, and BuildSnapshot plus OnNext must not interleave.
        /// </summary>
        private readonly object publishLock_ = new object();
        private bool disposed_;

        public MachineHealthSnapshot Current => health_.Value;
        /// <summary>
        /// Each subscriber gets its own DistinctUntilChanged, and the BehaviorSubject replays the
        /// current snapshot first, so a new subscriber always receives one value at once.
        /// </summary>
        public IObservable<MachineHealthSnapshot> HealthObs => health_.DistinctUntilChanged(SnapshotComparer.Instance);
        public IMachineInput<bool> RunBlockInput { get; }

        public MachineHealthProvider(AbortCauseHalComponent component, MachineAbortCauseLatchConfig config,
            IMachineInputOverridable<bool> breakawayInput = null,
            IEnumerable<MachineCommunicationHealthSource> communicationSources = null,
            global::Bellefen.Core.TaskStatusTopic taskStatus = null,
            EthercatDiagnosticsHalComponent ethercat = null)
        {
            component_ = component ?? throw new ArgumentNullException(nameof(component));
            config_ = config ?? throw new ArgumentNullException(nameof(config));
            breakawayInput_ = breakawayInput;
            // Null sources are dropped and the list is copied, so the count check and loops below
            // see a fixed set.
            communicationSources_ = (communicationSources ?? Enumerable.Empty<MachineCommunicationHealthSource>())
                .Where(x => x != null)
                .ToList()
                .AsReadOnly();
            taskStatus_ = taskStatus;
            ethercat_ = ethercat;
            // BuildSnapshot runs before any subscription, so the subject starts with a value;
            // every field it reads must already be assigned above this line.
            health_ = new BehaviorSubject<MachineHealthSnapshot>(BuildSnapshot());
            RunBlockInput = new MachineHealthRunBlockInput(this);

            ethercat_?.Changes.Subscribe(_ => PublishSnapshot()).DisposeWith(cleanup_);
            // The Select(_ => false) calls only give the different event streams one element type
            // so Merge can combine them; the value itself is ignored.
            Observable.Merge(
                component_.Active.ValueObs.Select(_ => false),
                component_.Armed.ValueObs.Select(_ => false),
                Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                        h => component_.PropertyChanged += h, h => component_.PropertyChanged -= h)
                    .Where(e => e.EventArgs.PropertyName == nameof(AbortCauseHalComponent.Synced))
                    .Select(_ => false))
                .Subscribe(_ => PublishSnapshot())
                .DisposeWith(cleanup_);

            breakawayInput_?.OverrideActiveObs.Subscribe(_ => PublishSnapshot()).DisposeWith(cleanup_);

            foreach (var source in communicationSources_) {
                var service = source.Service;
                // Only changes to the Ready property trigger a rebuild; other property changes on
                // the service are ignored.
                if (service is System.ComponentModel.INotifyPropertyChanged serviceNotify) {
                    Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                            h => serviceNotify.PropertyChanged += h, h => serviceNotify.PropertyChanged -= h)
                        .Where(e => e.EventArgs.PropertyName == nameof(IService.Ready))
                        .Subscribe(_ => PublishSnapshot())
                        .DisposeWith(cleanup_);
                }
                if (service is ICommunicationDiagnosticsProvider channelsProvider) {
                    // Subscribes to the channels present at construction; each channel triggers a
                    // rebuild on State, TimeoutCount or ConnectionAttemptCount changes.
                    foreach (var channel in channelsProvider.CommunicationChannels) {
                        Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                                h => channel.PropertyChanged += h, h => channel.PropertyChanged -= h)
                            .Where(e => e.EventArgs.PropertyName == nameof(CommunicationChannelDiagnostics.State)
                                || e.EventArgs.PropertyName == nameof(CommunicationChannelDiagnostics.TimeoutCount)
                                || e.EventArgs.PropertyName == nameof(CommunicationChannelDiagnostics.ConnectionAttemptCount))
                            .Subscribe(_ => PublishSnapshot())
                            .DisposeWith(cleanup_);
                    }
                }
            }

            // The timer is needed because the delayed check compares LastReceiveUtc with the
            // clock, which advances without any property event. For example, a channel last heard
            // 2.5 s ago becomes delayed at 3 s with nothing else firing.
            if (communicationSources_.Count != 0) {
                Observable.Interval(TimeSpan.FromSeconds(1))
                    .Subscribe(_ => PublishSnapshot())
                    .DisposeWith(cleanup_);
            }

            if (taskStatus_ != null) {
                Observable.Merge(
                        Observable.FromEventPattern(
                                h => taskStatus_.TaskStateChanged += h,
                                h => taskStatus_.TaskStateChanged -= h)
                            .Select(_ => false),
                        Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                                h => taskStatus_.PropertyChanged += h,
                                h => taskStatus_.PropertyChanged -= h)
                            .Where(e => e.EventArgs.PropertyName == nameof(global::Bellefen.Core.TaskStatusTopic.Ready))
                            .Select(_ => false))
                    .Subscribe(_ => PublishSnapshot())
                    .DisposeWith(cleanup_);
            }

        }

        private void PublishSnapshot() {
            lock (publishLock_) {
                if (disposed_) {
                    return;
                }
                health_.OnNext(BuildSnapshot());
            }
        }

        private MachineHealthSnapshot BuildSnapshot() {
            // The mask is read once, so the configured-cause filter, the unknown-bit check and the
            // snapshot's ActiveMask all see the same value.
            var activeMask = component_.Active.Value;
            var issues = new List<MachineHealthIssue>();
            // When unsynced, configured causes are not listed, but the unknown-bit check below
            // still runs on the same mask.
            if (!component_.Synced) {
                // Do not claim healthy data until fresh inputs prove otherwise.
                issues.Add(new MachineHealthIssue(
                    key: "health-inputs-not-synchronized",
                    title: "Health inputs unavailable",
                    detail: string.Empty,
                    severity: MachineAbortCauseHealthSeverity.Faulted,
                    blocksRun: true));
            } else {
                // The 0..31 range check matters because C# masks a uint shift count to five bits,
                // so 1u << 33 would silently test bit 1.
                issues.AddRange(config_.Causes
                    .Where(c => c.Index >= 0 && c.Index < 32 && (activeMask & (1u << c.Index)) != 0)
                    .OrderBy(c => c.Index)
                    .Select(c => new MachineHealthIssue(c)));
            }

            // Example: causes at indices 0 and 3 give knownMask 0x9; an active mask of 0xC then
            // leaves unknownMask 0x4, reported as "0x00000004".
            uint knownMask = config_.Causes
                .Where(c => c.Index >= 0 && c.Index < 32)
                .Aggregate(0u, (mask, cause) => mask | (1u << cause.Index));
            uint unknownMask = activeMask & ~knownMask;
            if (unknownMask != 0) {
                issues.Add(new MachineHealthIssue(
                    key: "unconfigured-active-cause",
                    title: "Unknown machine fault",
                    detail: $"Cause bits 0x{unknownMask:X8} are not defined in the machine configuration.",
                    severity: MachineAbortCauseHealthSeverity.Faulted,
                    blocksRun: true));
            }

            // This is an Attention issue that does not block running, so on its own it yields Warn
            // with RunAllowed still true.
            if (breakawayInput_?.OverrideActive ?? false) {
                issues.Add(new MachineHealthIssue(
                    key: "head-breakaway-override",
                    title: "Head breakaway overridden",
                    detail: string.Empty,
                    severity: MachineAbortCauseHealthSeverity.Attention,
                    blocksRun: false));
            }

            foreach (var source in communicationSources_) {
                AddCommunicationIssue(source, issues);
            }

            AddTaskStateIssue(issues);

            AddEthercatIssues(issues);

            // Any Faulted issue gives Fault; otherwise any issue at all gives Warn. Overall state
            // and RunAllowed are independent, so an EtherCAT Attention issue gives Warn yet still
            // blocks running.
            var overall = MachineHealthState.Ready;
            if (issues.Any(i => i.Severity == MachineAbortCauseHealthSeverity.Faulted)) {
                overall = MachineHealthState.Fault;
            }
            else if (issues.Count != 0) {
                overall = MachineHealthState.Warn;
            }

            return new MachineHealthSnapshot(overall, issues, !issues.Any(i => i.BlocksRun), activeMask);
        }

        private void AddTaskStateIssue(ICollection<MachineHealthIssue> issues) {
            // No issue is added when there is no topic, when the topic is not Ready and its state
            // cannot be relied on, or when the state is On.
            if (taskStatus_ == null || !taskStatus_.Ready || taskStatus_.TaskState == global::Bellefen.Core.TaskState.On) {
                return;
            }

            // Every state other than EStopReset and Off is reported as an active e-stop.
            var (key, title, detail) = taskStatus_.TaskState switch {
                global::Bellefen.Core.TaskState.EStopReset => ("machine-enable-off", "Machine enable off", string.Empty),
                global::Bellefen.Core.TaskState.Off => ("machine-power-off", "Machine power off", string.Empty),
                _ => ("machine-estop", "E-stop active", string.Empty)
            };
            issues.Add(new MachineHealthIssue(
                key: key,
                title: title,
                detail: detail,
                severity: MachineAbortCauseHealthSeverity.Faulted,
                blocksRun: true));
        }

        private void AddEthercatIssues(ICollection<MachineHealthIssue> issues) {
            if (ethercat_ == null) {
                return;
            }
            // Only master nodes are reported, and the key embeds master.Name, so each master that
            // is not ready yields its own issue.
            var masters = ethercat_.ReadStatus()
                .Where(s => !s.Node.IsSlave && !s.Node.IsInstance);
            foreach (var master in masters) {
                if (master.Ready) {
                    continue;
                }
                // Every master that is not ready blocks running, even when its severity is only
                // Attention.
                issues.Add(new MachineHealthIssue(
                    key: $"ethercat-{master.Name}",
                    title: $"{master.DisplayName}: {master.Status}",
                    detail: master.Summary,
                    severity: master.Faulted
                        ? MachineAbortCauseHealthSeverity.Faulted
                        : MachineAbortCauseHealthSeverity.Attention,
                    blocksRun: true));
            }
        }

        private static void AddCommunicationIssue(MachineCommunicationHealthSource source, ICollection<MachineHealthIssue> issues) {
            // A service without channel diagnostics gets an empty channel list, so only its Ready
            // flag decides.
            var channels = (source.Service as ICommunicationDiagnosticsProvider)?.CommunicationChannels
                ?? new List<CommunicationChannelDiagnostics>().AsReadOnly();
            var unavailable = channels.Where(c => c.State != ChannelState.Connected).ToList();
            // Either an unready service or any channel not Connected produces a single issue. The
            // return skips the delay check, so a source never reports both unavailable and
            // delayed.
            if (!source.Service.Ready || unavailable.Count != 0) {
                issues.Add(new MachineHealthIssue(
                    key: $"controller-communication-{source.Key}",
                    title: $"{source.DisplayName} communication unavailable",
                    detail: BuildCommunicationDetail(source.Service, channels),
                    severity: source.BlocksRunWhenUnavailable
                        ? MachineAbortCauseHealthSeverity.Faulted
                        : MachineAbortCauseHealthSeverity.Attention,
                    blocksRun: source.BlocksRunWhenUnavailable));
                return;
            }

            // Channels that have never received (null timestamp) are never counted as delayed; the
            // 3 s threshold is inclusive. Only the delayed channels appear in this detail, while
            // the unavailable detail lists all channels.
            var delayed = channels.Where(c => c.LastReceiveUtc.HasValue
                                              && DateTime.UtcNow - c.LastReceiveUtc.Value >= TimeSpan.FromSeconds(3)).ToList();
            if (delayed.Count != 0) {
                issues.Add(new MachineHealthIssue(
                    key: $"controller-communication-{source.Key}-delayed",
                    title: $"{source.DisplayName} communication delayed",
                    detail: BuildCommunicationDetail(source.Service, delayed),
                    severity: MachineAbortCauseHealthSeverity.Attention,
                    blocksRun: false));
            }
        }

        private static string BuildCommunicationDetail(IService service, IEnumerable<CommunicationChannelDiagnostics> channels) {
            var lines = (channels ?? Enumerable.Empty<CommunicationChannelDiagnostics>())
                .Select(channel => {
                    // "O" is the round-trip ISO 8601 format; a channel with no receive yet shows
                    // "never".
                    var lastReceive = channel.LastReceiveUtc?.ToString("O") ?? "never";
                    return $"{channel.Name}: {channel.State}; last receive {lastReceive}; " +
                           $"Rx {channel.ReceivedFrameCount}; Tx {channel.TransmittedFrameCount}; " +
                           $"timeouts {channel.TimeoutCount}";
                })
                .ToList();
            // Without channels, the detail falls back to the service's ready state so it is never
            // empty.
            if (lines.Count == 0) {
                lines.Add(service.Ready ? "Service ready" : "Service not ready");
            }
            return string.Join(Environment.NewLine, lines);
        }

        public void Dispose() {
            // A second call is a no-op. The flag is set before cleanup, so a publish that checks
            // it afterwards returns without touching the disposed subject.
            if (disposed_) {
                return;
            }
            disposed_ = true;
            cleanup_.Dispose();
            health_.Dispose();
        }

        private sealed class MachineHealthRunBlockInput : IMachineInput<bool>
        {
            private readonly IMachineHealthProvider provider_;
            /// <summary>
            /// Reads the provider's current snapshot on each access; true means running is blocked.
            /// </summary>
            public bool Value => !provider_.Current.RunAllowed;
            public IObservable<bool> ValueObs { get; }

            public MachineHealthRunBlockInput(IMachineHealthProvider provider) {
                provider_ = provider;
                // Its own DistinctUntilChanged is needed because HealthObs emits whenever issues
                // change, even when RunAllowed stays the same.
                ValueObs = provider.HealthObs.Select(h => !h.RunAllowed).DistinctUntilChanged();
            }
        }


        private sealed class SnapshotComparer : IEqualityComparer<MachineHealthSnapshot>
        {
            public static SnapshotComparer Instance { get; } = new SnapshotComparer();

            /// <summary>
            /// Issues are compared in order on key, title, detail, severity and BlocksRun. Because
            /// the detail text embeds frame counts and timestamps, a rebuild with advancing
            /// counters counts as a new snapshot and is republished.
            /// </summary>
            public bool Equals(MachineHealthSnapshot x, MachineHealthSnapshot y) {
                if (ReferenceEquals(x, y)) {
                    return true;
                }
                if (x == null || y == null) {
                    return false;
                }
                if (x.OverallState != y.OverallState || x.RunAllowed != y.RunAllowed || x.ActiveMask != y.ActiveMask) {
                    return false;
                }
                return x.ActiveIssues.Select(i => (i.Key, i.Title, i.Detail, i.Severity, i.BlocksRun))
                    .SequenceEqual(y.ActiveIssues.Select(i => (i.Key, i.Title, i.Detail, i.Severity, i.BlocksRun)));
            }

            /// <summary>
            /// The hash uses only the scalar fields. This stays consistent with Equals, since equal
            /// snapshots always share those fields, and the issue lists do not affect it.
            /// </summary>
            public int GetHashCode(MachineHealthSnapshot obj) {
                if (obj == null) {
                    return 0;
                }
                unchecked {
                    var hash = (int)obj.OverallState;
                    hash = (hash * 397) ^ obj.RunAllowed.GetHashCode();
                    hash = (hash * 397) ^ obj.ActiveMask.GetHashCode();
                    return hash;
                }
            }
        }
    }
}
