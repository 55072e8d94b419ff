/*
 * Presents one device output override channel to the UI and turns operator actions into override
 * commands. Values from the channel binding are mirrored into change-notifying properties on the
 * dispatcher. The override-enabled, override-active and output streams from that binding decide
 * when the force-on, force-off and release commands can run. Each command sends a
 * MachineDeviceOutputOverrideCommand for the channel name to the injected handler.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status {
    public class DeviceOutputOverrideChannelVm : VmBase {
        private readonly DeviceOutputOverrideBinding binding_;
        private readonly ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler_;

        private bool overrideEnabled_;
        private bool output_;
        private bool savedCommand_;
        private bool overrideActive_;
        private bool normalBlocked_;

        public string DisplayName => binding_.DisplayName;
        public string ChannelName => binding_.ChannelName;
        public string HalName => binding_.HalName;
        /// <summary>
        /// Shows one name when the channel and HalName values match ignoring case, and otherwise
        /// both: "Coolant" and "coolant" give "coolant", while "Coolant" and "hal.x" give "Coolant
        /// / hal.x".
        /// </summary>
        public string TechnicalName => string.Equals(ChannelName, HalName, StringComparison.OrdinalIgnoreCase)
                ? HalName
                : ChannelName + " / " + HalName;

        public string EmergencyPolicy => binding_.EmergencyPolicy.ToString();

        /// <summary>
        /// The setters are private, so these properties change only through the initial values and
        /// the binding's value streams set up in the constructor.
        /// </summary>
        public bool OverrideEnabled {
            get => overrideEnabled_;
            private set => this.RaiseAndSetIfChanged(ref overrideEnabled_, value);
        }

        public bool Output {
            get => output_;
            private set => this.RaiseAndSetIfChanged(ref output_, value);
        }

        public bool SavedCommand {
            get => savedCommand_;
            private set => this.RaiseAndSetIfChanged(ref savedCommand_, value);
        }

        public bool OverrideActive {
            get => overrideActive_;
            private set => this.RaiseAndSetIfChanged(ref overrideActive_, value);
        }

        public bool NormalBlocked {
            get => normalBlocked_;
            private set => this.RaiseAndSetIfChanged(ref normalBlocked_, value);
        }

        public ReactiveCommand<Unit, Unit> ForceOnCommand { get; }
        public ReactiveCommand<Unit, Unit> ForceOffCommand { get; }
        public ReactiveCommand<Unit, Unit> ReleaseCommand { get; }

        public DeviceOutputOverrideChannelVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            DeviceOutputOverrideBinding binding,
            ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler)
            : base(schedulerProvider, translator) {
            binding_ = binding ?? throw new ArgumentNullException(nameof(binding));
            commandHandler_ = commandHandler ?? throw new ArgumentNullException(nameof(commandHandler));

            // StartWith seeds each stream with the binding's current value, so CombineLatest
            // produces a result at once. Without it, the combination would wait until all three
            // sources had each emitted, and the command gates would stay unset until then.
            var overrideEnabledObs = binding_.OverrideEnabled.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .StartWith(binding_.OverrideEnabled.Value);

            var overrideActiveObs = binding_.OverrideActive.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .StartWith(binding_.OverrideActive.Value);

            var outputObs = binding_.Output.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .StartWith(binding_.Output.Value);

            // Force-on is allowed while overrides are enabled, unless an override is already
            // active with the output on. For example, enabled, active and output all true gives
            // false, while the same with output false gives true.
            var canApply = overrideEnabledObs.CombineLatest(overrideActiveObs, outputObs,
                (enabled, active, outValue) => enabled && (!active || !outValue));

            // With overrides enabled, this is false only when an override is active and the output
            // is off. For example, enabled and active true with output false gives false, and with
            // output true gives true.
            var canRelease = overrideEnabledObs.CombineLatest(overrideActiveObs, outputObs,
                (enabled, active, outValue) => enabled && (!active || outValue));

            ForceOnCommand = ReactiveUI.ReactiveCommand.Create(
                () => SetOverride(true),
                canApply);

            ForceOffCommand = ReactiveUI.ReactiveCommand.Create(
                () => SetOverride(false),
                canRelease);

            // Release depends only on an override being active, whatever the override-enabled
            // value.
            ReleaseCommand = ReactiveUI.ReactiveCommand.Create(ReleaseOverride, overrideActiveObs);

            // Seed the properties synchronously so the view has current values before the first
            // stream notification reaches the dispatcher.
            OverrideEnabled = binding_.OverrideEnabled.Value;
            Output = binding_.Output.Value;
            SavedCommand = binding_.SavedCommand.Value;
            OverrideActive = binding_.OverrideActive.Value;
            NormalBlocked = binding_.NormalBlocked.Value;

            binding_.OverrideEnabled.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => OverrideEnabled = v);

            binding_.Output.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => Output = v);

            binding_.SavedCommand.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => SavedCommand = v);

            binding_.OverrideActive.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => OverrideActive = v);

            binding_.NormalBlocked.ValueObs
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(v => NormalBlocked = v);
        }
        private void SetOverride(bool value) {
            // Commands address the channel by ChannelName, not by HalName or DisplayName.
            commandHandler_.Execute(new MachineDeviceOutputOverrideCommand(
                binding_.ChannelName,
                value ? MachineDeviceOutputOverrideCommandType.ForceOn
                      : MachineDeviceOutputOverrideCommandType.ForceOff));
        }

        private void ReleaseOverride() {
            commandHandler_.Execute(new MachineDeviceOutputOverrideCommand(
                binding_.ChannelName,
                MachineDeviceOutputOverrideCommandType.Release));
        }
    }
}
