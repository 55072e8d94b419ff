/*
 * Builds the state for a machine status screen from the services passed to its constructor. It
 * first fills observable collections with power, homing and automatic status rows, health issues,
 * one amplifier per real axis, lifters, output override channels and EtherCAT buses. It then
 * subscribes to each source so later changes are moved onto the dispatcher scheduler before they
 * touch those collections. Amplifiers are created before the EtherCAT buses because each EtherCAT
 * device looks up its amplifier by axis index. Every subscription is added to one
 * CompositeDisposable, and Dispose releases it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Bellefen.Core;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Cnc.Machine.Axis;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Cnc.Machine.Power;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status
{
    public class MachineStatusWorkspaceVm : VmBase, IHasMenuContributions, IDisposable
    {
        /// <summary>
        /// May be null, in which case MenuContributionSets yields an empty sequence.
        /// </summary>
        private readonly MenuContributionSet commonMachineMenuContributions_;
        private bool disposed_;
        /// <summary>
        /// Owns every subscription made during construction, so disposing it stops all further
        /// updates to this view model.
        /// </summary>
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private bool hasActiveHealthIssues_;

        public IEnumerable<MenuContributionSet> MenuContributionSets
        {
            get
            {
                // A null set gives an empty array rather than a one-element array holding null.
                return commonMachineMenuContributions_ != null ?
                    new[] { commonMachineMenuContributions_ } :
                    Array.Empty<MenuContributionSet>();
            }
        }

        public ObservableCollection<MachineStatusValueVm> MachineStatus
        {
            get;
        } = new ObservableCollection<MachineStatusValueVm>();

        public ObservableCollection<LifterStatusVm> Lifters
        {
            get;
        } = new ObservableCollection<LifterStatusVm>();

        public ObservableCollection<AmplifierStatusVm> Amplifiers
        {
            get;
        } = new ObservableCollection<AmplifierStatusVm>();

        /// <summary>
        /// Recomputed on every read: these are the amplifiers that no EtherCAT device status has
        /// been linked to.
        /// </summary>
        public IEnumerable<AmplifierStatusVm> StandaloneAmplifiers =>
            Amplifiers.Where(a => a.EthercatStatus == null);

        public bool HasStandaloneAmplifiers => StandaloneAmplifiers.Any();

        public bool HasEthercat
        {
            get;
        }

        public ObservableCollection<DeviceOutputOverrideChannelVm> OutputOverrides
        {
            get;
        } = new ObservableCollection<DeviceOutputOverrideChannelVm>();

        public ObservableCollection<MachineHealthIssueVm> ActiveHealthIssues
        {
            get;
        } = new ObservableCollection<MachineHealthIssueVm>();

        public bool HasOutputOverrides => OutputOverrides.Count > 0;
        /// <summary>
        /// HasLifters and HasAmplifiers are derived from their collections, so RefreshLifters and
        /// InitializeAmplifiers raise their change notifications by hand after filling them.
        /// </summary>
        public bool HasLifters => Lifters.Count > 0;
        public bool HasAmplifiers => Amplifiers.Count > 0;
        public bool HasActiveHealthIssues
        {
            get { return hasActiveHealthIssues_; }
            private set { this.RaiseAndSetIfChanged(ref hasActiveHealthIssues_, value); }
        }

        /// <summary>
        /// Shown until the first health snapshot arrives; after that it is set to "Ready" and never
        /// changes back. If no health provider is given, it keeps this value.
        /// </summary>
        private string machineHealthEmptyText_ = "Health unavailable";
        public string MachineHealthEmptyText
        {
            get { return machineHealthEmptyText_; }
            private set { this.RaiseAndSetIfChanged(ref machineHealthEmptyText_, value); }
        }

        public ObservableCollection<EthercatBusStatusVm> EthercatBuses
        {
            get;
        } = new ObservableCollection<EthercatBusStatusVm>();

        public MachineStatusWorkspaceVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IDeviceOutputOverrideController deviceOutputOverrideController,
            IMachinePowerStatus powerStatus,
            IHomingStatusProvider homingStatus,
            AutoController autoController,
            LifterController lifterController,
            IEnumerable<MachineAxisConfig> axes,
            MotionStatusTopic motionStatus,
            IEnumerable<MachineAxisStatusHalComponent> axisStatusComponents,
            IEnumerable<SGD7SHalTuningComponent> sigma7Components,
            IMachineHealthProvider machineHealthProvider,
            MenuContributionSet commonMachineMenuContributions,
            EthercatDiagnosticsHalComponent ethercat = null)
            : base(schedulerProvider, translator)
        {
            Title = Translator.Translate("Status");
            commonMachineMenuContributions_ = commonMachineMenuContributions;

            // Channels are added once, sorted by display name, and each view model also gets the
            // controller.
            if (deviceOutputOverrideController != null)
            {
                foreach (var channel in deviceOutputOverrideController.OverrideChannels
                    .OrderBy(o => o.DisplayName))
                {
                    OutputOverrides.Add(new DeviceOutputOverrideChannelVm(
                        SchedulerProvider,
                        Translator,
                        channel,
                        deviceOutputOverrideController));
                }
            }

            // Amplifiers must exist before the EtherCAT block below, because device view models
            // match amplifiers by axis index.
            InitializeMachineStatus(powerStatus, homingStatus, autoController);

            InitializeMachineHealth(machineHealthProvider);

            InitializeAmplifiers(axes, motionStatus, homingStatus, axisStatusComponents, sigma7Components);
            InitializeLifters(lifterController);

            HasEthercat = ethercat != null;
            if (ethercat != null)
            {
                // One snapshot supplies both the buses and their devices, so the two lists agree.
                // Buses are nodes that are neither instances nor slaves. A bus's devices are
                // entries whose MasterPrefix equals the bus name, ordered by Position.
                var statusSnapshot = ethercat.ReadStatus();
                foreach (var bus in statusSnapshot
                    .Where(s => !s.Node.IsInstance && !s.Node.IsSlave))
                {
                    EthercatBuses.Add(new EthercatBusStatusVm(
                        bus,
                        statusSnapshot
                            .Where(s => s.Node.MasterPrefix == bus.Name)
                            .OrderBy(s => s.Node.Position)
                            .Select(s => new EthercatDeviceStatusVm(
                                s,
                                Amplifiers.FirstOrDefault(a =>
                                    a.Index == s.Node.AxisIndex))
                            )));
                }

                // Throttle turns a burst of change signals into one re-read after 50 ms with no
                // further signal. StartWith forces one re-read right after subscribing, without
                // waiting for a change.
                ethercat.Changes
                    .Throttle(TimeSpan.FromMilliseconds(50))
                    .StartWith(false)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ =>
                    {
                        // Keyed by Name, so duplicate names in a read make ToDictionary throw. The
                        // lookups below expect every name from the first snapshot to still exist;
                        // a missing one throws KeyNotFoundException.
                        var currentStatus = ethercat.ReadStatus()
                            .ToDictionary(s => s.Name);
                        foreach (var bus in EthercatBuses)
                        {
                            // Only Status objects are replaced, looked up by the current object's
                            // Name. The set of buses and devices stays as it was built in the
                            // constructor.
                            bus.Status = currentStatus[bus.Status.Name];
                            foreach (var device in bus.Devices)
                                device.Status = currentStatus[device.Status.Name];
                        }
                    })
                    .DisposeWith(cleanup_);
            }
        }

        /// <summary>
        /// Each emitted snapshot replaces the whole issue list rather than merging with it.
        /// </summary>
        private void InitializeMachineHealth(IMachineHealthProvider machineHealthProvider)
        {
            if (machineHealthProvider == null)
                return;

            machineHealthProvider.HealthObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(snapshot =>
                {
                    ActiveHealthIssues.Clear();
                    foreach (var issue in snapshot.ActiveIssues)
                        ActiveHealthIssues.Add(new MachineHealthIssueVm(issue));
                    // Set after the list is rebuilt, so the flag matches the collection once the
                    // handler finishes.
                    HasActiveHealthIssues = ActiveHealthIssues.Count > 0;
                    MachineHealthEmptyText = "Ready";
                })
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// The three rows are always added in this order. A row whose source is null keeps the
        /// value "Unknown".
        /// </summary>
        private void InitializeMachineStatus(
            IMachinePowerStatus powerStatus,
            IHomingStatusProvider homingStatus,
            AutoController autoController)
        {
            var power = new MachineStatusValueVm("Power", "Unknown");
            var homing = new MachineStatusValueVm("Homing", "Unknown");
            var automatic = new MachineStatusValueVm("Automatic", "Unknown");
            MachineStatus.Add(power);
            MachineStatus.Add(homing);
            MachineStatus.Add(automatic);

            if (powerStatus != null)
            {
                // Read synchronously so the row is correct before the first change event.
                UpdatePower(power, powerStatus.MachinePoweredOn);
                // Only a source that raises PropertyChanged gets live updates; any other keeps the
                // value read above.
                if (powerStatus is INotifyPropertyChanged notify)
                {
                    Observable
                        .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                            h => notify.PropertyChanged += h,
                            h => notify.PropertyChanged -= h)
                        .Where(e => string.IsNullOrEmpty(e.EventArgs.PropertyName) ||
                            e.EventArgs.PropertyName == nameof(IMachinePowerStatus.MachinePoweredOn))
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Subscribe(_ => UpdatePower(power, powerStatus.MachinePoweredOn))
                        .DisposeWith(cleanup_);
                }
            }

            if (homingStatus != null)
            {
                UpdateHoming(homing, homingStatus.AllAxesHomed);
                homingStatus.AllAxesHomedObs
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(v => UpdateHoming(homing, v))
                    .DisposeWith(cleanup_);
            }

            if (autoController != null)
            {
                // The current state is applied first, and then every later emission from
                // ProgramRunStateObs.
                UpdateAutomatic(automatic, autoController.ProgramRunState.CurrentState);
                autoController.ProgramRunStateObs
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(v => UpdateAutomatic(automatic, v.CurrentState))
                    .DisposeWith(cleanup_);
            }
        }

        private void InitializeLifters(LifterController lifterController)
        {
            if (lifterController == null)
                return;

            // Fills the list immediately; the subscription below then rebuilds it on every
            // changeset from the lifter cache.
            RefreshLifters(lifterController);
            lifterController.Lifters.Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => RefreshLifters(lifterController))
                .DisposeWith(cleanup_);
        }

        private void InitializeAmplifiers(
            IEnumerable<MachineAxisConfig> axes,
            MotionStatusTopic motionStatus,
            IHomingStatusProvider homingStatus,
            IEnumerable<MachineAxisStatusHalComponent> axisStatusComponents,
            IEnumerable<SGD7SHalTuningComponent> sigma7Components)
        {
            if (axes == null)
                return;

            // Homing entries with a negative index are dropped. Two entries with the same index
            // make ToDictionary throw.
            var homingByAxis = (homingStatus?.Axes?.Items ?? Enumerable.Empty<AxisHomingStatus>())
                .Where(a => a.Index >= 0)
                .ToDictionary(a => a.Index, a => a);

            // Keyed case-insensitively by AxisPrefix; duplicate prefixes throw here, and the same
            // holds for the Sigma-7 map below.
            var componentsByAxis = (axisStatusComponents ?? Enumerable.Empty<MachineAxisStatusHalComponent>())
                .ToDictionary(c => c.AxisPrefix, StringComparer.OrdinalIgnoreCase);

            var sigma7ByAxis = (sigma7Components ?? Enumerable.Empty<SGD7SHalTuningComponent>())
                .ToDictionary(c => c.AxisPrefix, StringComparer.OrdinalIgnoreCase);

            // Skips null axes, faked axes and negative indices, and orders the rest by index, so
            // Amplifiers only holds real, indexed axes.
            foreach (var axis in axes.Where(a => a != null && !a.AxisIsFaked && a.Index.Value >= 0)
                .OrderBy(a => a.Index.Value))
            {
                var statusVm = new AmplifierStatusVm(axis);
                Amplifiers.Add(statusVm);

                if (homingByAxis.TryGetValue(axis.Index.Value, out var homingStatusVm))
                    BindHomingStatus(statusVm, homingStatusVm);

                // The coordinate is trimmed and lowercased, so " X " becomes "x". Because the maps
                // ignore case, it matches a component prefix of "X" or "x".
                var key = axis.Coordinate.Value.Trim().ToLowerInvariant();
                if (componentsByAxis.TryGetValue(key, out var component))
                    BindAxisStatus(statusVm, component);

                if (sigma7ByAxis.TryGetValue(key, out var sigma7Component))
                {
                    // The flag is set only for axes that have a matching Sigma-7 component.
                    statusVm.HasSigma7Diagnostics = true;
                    BindSigma7Diagnostics(statusVm, sigma7Component);
                }
            }
            // Raised once here, because Amplifiers is only filled in this loop.
            this.RaisePropertyChanged(nameof(HasAmplifiers));

            if (motionStatus == null)
                return;

            // Applies the current motion status at once, before any changeset arrives.
            RefreshAmplifiers(motionStatus);

            // Any add, remove or update in the axis cache re-applies status to every amplifier.
            motionStatus.Axes.Connect()
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => RefreshAmplifiers(motionStatus))
                .DisposeWith(cleanup_);

            // MergeMany subscribes to both events of each axis in the cache and drops them when
            // the axis leaves the cache. Each event updates only the amplifier for that axis.
            motionStatus.Axes.Connect()
                .MergeMany(axis =>
                    Observable.Merge(
                        Observable.FromEventPattern(
                                h => axis.EnableStatusChanged += h,
                                h => axis.EnableStatusChanged -= h)
                            .Select(_ => axis),
                        Observable.FromEventPattern(
                                h => axis.TrackingStatusChanged += h,
                                h => axis.TrackingStatusChanged -= h)
                            .Select(_ => axis)))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(axis => UpdateAmplifier(axis))
                .DisposeWith(cleanup_);
        }

        private void RefreshAmplifiers(MotionStatusTopic motionStatus)
        {
            foreach (var axis in motionStatus.Axes.Items)
                UpdateAmplifier(axis);
        }

        /// <summary>
        /// Matches by Index. Axes with no amplifier, such as faked ones or those with a negative
        /// index, are ignored.
        /// </summary>
        private void UpdateAmplifier(AxisMotionStatus axis)
        {
            if (axis == null)
                return;

            Amplifiers.FirstOrDefault(a => a.Index == axis.Index)?.Update(axis);
        }

        /// <summary>
        /// Copies the current home state first, then follows State changes for the life of the
        /// subscription.
        /// </summary>
        private void BindHomingStatus(AmplifierStatusVm amplifier, AxisHomingStatus axis)
        {
            if (amplifier == null || axis == null)
                return;

            amplifier.HomeState = axis.State;
            Observable
                .FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => axis.PropertyChanged += h,
                    h => axis.PropertyChanged -= h)
                .Where(e => string.IsNullOrEmpty(e.EventArgs.PropertyName) ||
                    e.EventArgs.PropertyName == nameof(AxisHomingStatus.State))
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(_ => amplifier.HomeState = axis.State)
                .DisposeWith(cleanup_);
        }

        private void BindAxisStatus(AmplifierStatusVm amplifier, MachineAxisStatusHalComponent component)
        {
            if (amplifier == null || component == null)
                return;

            // Marks the home switch as present only when a matching status component exists;
            // without one, this stays as the amplifier left it.
            amplifier.HasHomeSwitch = true;
            component.HomeSwitch.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.HomeSwitch = v)
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// Each Sigma-7 signal gets its own subscription writing one amplifier property. The error
        /// code and raw status are shown as hex.
        /// </summary>
        private void BindSigma7Diagnostics(AmplifierStatusVm amplifier, SGD7SHalTuningComponent component)
        {
            if (amplifier == null || component == null)
                return;

            component.Warning.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.SigmaWarning = v)
                .DisposeWith(cleanup_);
            component.Fault.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.SigmaFault = v)
                .DisposeWith(cleanup_);
            component.OperationEnabled.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.SigmaOperationEnabled = v)
                .DisposeWith(cleanup_);
            component.VoltageEnabled.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.SigmaVoltageEnabled = v)
                .DisposeWith(cleanup_);
            component.TuningConfigError.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.SigmaTuningConfigError = v)
                .DisposeWith(cleanup_);
            component.ErrorCode.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.SigmaErrorCode = FormatHex(v, 4))
                .DisposeWith(cleanup_);
            component.StatusRaw.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => amplifier.SigmaStatusRaw = FormatHex(v, 4))
                .DisposeWith(cleanup_);
        }

        /// <summary>
        /// The format's digit count is a minimum. For example, 26 with 4 digits gives "0x001A",
        /// while 0x12345 keeps all five digits.
        /// </summary>
        private static string FormatHex(uint value, int digits)
        {
            return "0x" + value.ToString($"X{digits}");
        }

        /// <summary>
        /// Rebuilds the list from scratch, ordered by lifter index, instead of applying the
        /// changeset.
        /// </summary>
        private void RefreshLifters(LifterController lifterController)
        {
            Lifters.Clear();
            foreach (var lifter in lifterController.Lifters.Items.OrderBy(l => l.Index.Value))
                Lifters.Add(new LifterStatusVm(lifter));
            this.RaisePropertyChanged(nameof(HasLifters));
        }

        /// <summary>
        /// Power off is shown as a warning, not as an error state.
        /// </summary>
        private static void UpdatePower(MachineStatusValueVm status, bool machinePoweredOn)
        {
            status.Value = machinePoweredOn ? "On" : "Off";
            status.State = machinePoweredOn ?
                MachineStatusValueState.Ok :
                MachineStatusValueState.Warning;
        }

        private static void UpdateHoming(MachineStatusValueVm status, bool allAxesHomed)
        {
            status.Value = allAxesHomed ? "All axes homed" : "Not homed";
            status.State = allAxesHomed ?
                MachineStatusValueState.Ok :
                MachineStatusValueState.Warning;
        }

        /// <summary>
        /// The displayed value is the enum name. Idle maps to Ok and every other run state maps to
        /// Active.
        /// </summary>
        private static void UpdateAutomatic(
            MachineStatusValueVm status,
            AutoControlRunState state)
        {
            status.Value = state.ToString();
            status.State = state == AutoControlRunState.Idle ?
                MachineStatusValueState.Ok :
                MachineStatusValueState.Active;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated calls do nothing. Subscriptions are released only on
        /// the disposing path.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
                return;

            if (disposing)
                cleanup_.Dispose();

            disposed_ = true;
        }
    }
}
