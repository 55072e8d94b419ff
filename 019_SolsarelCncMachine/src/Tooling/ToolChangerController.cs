/*
 * Bridges the tool-change HAL pins, the I/O status topic and the NC parameter table for the
 * machine's tool changer. The constructor builds hot, replaying observables for the active tool,
 * attachment and enabled state, and wires request/acknowledge rules between HAL input and output
 * pins. It connects everything only after all subscriptions exist and keeps them in one
 * disposable. Config is the shared state: each new Config is pushed out as NC parameters by
 * SyncParameters, while a change to parameter 4927 comes back through UpdateConfigFromParameter
 * and rebuilds Config. Execute lets the GUI acknowledge a manual prepare or change, and Dispose
 * tears the subscriptions down.
 */
namespace Solsarel.Cnc.Machine.Tooling
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using DynamicData;
    using Solsarel.Cnc.Interp;
    using Solsarel.Core;
    using Solsarel.Core.Command;
    using Solsarel.Core.Reactive;
    using Solsarel.Core.Units;
    using global::Bellefen.Core;
    using ReactiveUI;

    /// <summary>
    /// Provides control of the machine's tool changes and calculations.
    /// </summary>
    public class ToolChangerController : ReactiveObject, IToolChangeController, ICommandHandler<MachineManualToolChangeCommand>, IDisposable
    {
        /// <summary>
        /// The 4900 param
        /// </summary>
        private const int TOOL_CHANGER_PARAM_BASE = 4900;

        /// <summary>
        /// The tool probe 4920 param base
        /// </summary>
        private const int TOOL_PROBE_PARAM_BASE = 4920;

        /// <summary>
        /// Set by the first Dispose call so that later calls do nothing.
        /// </summary>
        private bool disposed_;

        /// <summary>
        /// Owns the three Connect handles and four subscriptions made in the constructor; disposing
        /// it stops all pin, parameter and Config reactions.
        /// </summary>
        private readonly IDisposable cleanup_;

        /// <summary>
        /// The scheduler provider used to obtain schedulers.
        /// </summary>
        private readonly ISchedulerProvider schedulerProvider_;

        /// <summary>
        /// The hal component instance.
        /// </summary>
        private readonly ToolChangerHalComponent halComponent_;

        /// <summary>
        /// The i/o topic instance.
        /// </summary>
        private readonly IoStatusTopic io_;

        /// <summary>
        /// The parameter handler instance.
        /// </summary>
        private readonly ICommandHandler<NcParameterCommand> paramHandler_;

        /// <summary>
        /// Keyed by parameter address; only address 4927 is watched, through a filtered Connect.
        /// </summary>
        private readonly IObservableCache<NcParameter, int> parameters_;

        /// <summary>
        /// Together with machineLinearUnits_, these are the units AssignConfig converts every
        /// incoming config into; both are fixed at construction.
        /// </summary>
        private readonly UnitDetail machineAngularUnits_;

        private readonly UnitDetail machineLinearUnits_;

        /// <summary>
        /// Null until AssignConfig receives a non-null config, because UpdateConfigFromParameter
        /// only rebuilds an existing config that has a probe config; SyncParameters writes zeros
        /// while it is null.
        /// </summary>
        private ToolChangerConfig config_;

        /// <inheritdoc/>
        public ToolChangerConfig Config { get => this.config_; private set => this.RaiseAndSetIfChanged(ref this.config_, value); }

        /// <inheritdoc/>
        public bool Enabled => this.io_.Ready;

        /// <inheritdoc/>
        public IObservable<bool> EnabledObs { get; }

        /// <inheritdoc/>
        public int ToolPrepNumber => this.halComponent_.ToolPrepNumber.Value;

        /// <inheritdoc/>
        public int ActiveToolNumber => this.io_.ToolInSpindle;

        /// <inheritdoc/>
        public IObservable<int> ActiveToolNumberObs { get; }

        /// <inheritdoc/>
        public int ActiveProcess => (int)Math.Round(this.halComponent_.ActiveProcess.Value);

        /// <inheritdoc/>
        public int ActiveAttachment => (int)Math.Round(this.halComponent_.ActiveAttachment.Value);

        /// <inheritdoc/>
        public IObservable<int> ActiveAttachmentObs { get; }

        /// <inheritdoc/>
        public bool IsVirtualChange => this.halComponent_.IsVirtualChange.Value;

        /// <inheritdoc/>
        public int NewToolNumber => this.halComponent_.ToolPrepNumber.Value;

        /// <inheritdoc/>
        public IObservable<bool> ToolChangeRequested => this.halComponent_.ChangeTool.ValueObs;

        /// <inheritdoc/>
        public IObservable<bool> ToolPrepareRequested => this.halComponent_.PrepareTool.ValueObs;

        /// <inheritdoc/>
        public bool AutomaticallyAcceptManualToolChange => this.Config?.AutomaticallyAcceptManualChange.Value ?? false;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolChangerController"/> class.
        /// </summary>
        /// <param name="schedulerProvider">The scheduler provider.</param>
        /// <param name="halComponent">The hal Component.</param>
        /// <param name="io">The i/o being used.</param>
        /// <param name="paramHandler">The parameter handler.</param>
        /// <param name="parameters">The parameter cache.</param>
        /// <param name="machineLinearUnits">The current machine linear units</param>
        /// <param name="machineAngularUnits">The current machine angular units</param>
        public ToolChangerController(
            ISchedulerProvider schedulerProvider,
            ToolChangerHalComponent halComponent,
            IoStatusTopic io,
            ICommandHandler<NcParameterCommand> paramHandler,
            IObservableCache<NcParameter, int> parameters,
            UnitDetail machineLinearUnits,
            UnitDetail machineAngularUnits)
        {
            // Every dependency is required; a null argument throws before any subscription is
            // made, so nothing needs cleanup on failure.
            this.schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            this.halComponent_ = halComponent ?? throw new ArgumentNullException(nameof(halComponent));
            this.io_ = io ?? throw new ArgumentNullException(nameof(io));
            this.paramHandler_ = paramHandler ?? throw new ArgumentNullException(nameof(paramHandler));
            this.parameters_ = parameters ?? throw new ArgumentNullException(nameof(parameters));
            this.machineLinearUnits_ = machineLinearUnits ?? throw new ArgumentNullException(nameof(machineLinearUnits));
            this.machineAngularUnits_ = machineAngularUnits ?? throw new ArgumentNullException(nameof(machineAngularUnits));

            // Publish observables hot with an initial value so the current value comes through immediately
            var activeToolObs = Observable.FromEventPattern(h => this.io_.ToolStatusChanged += h, h => this.io_.ToolStatusChanged -= h)
                .ObserveOn(this.schedulerProvider_.Immediate)
                .Select(_ => this.ActiveToolNumber)
                .DistinctUntilChanged()
                .Publish(this.ActiveToolNumber);
            // Publish with the current ActiveToolNumber means a subscriber first gets the value
            // read here at construction. After Connect runs below, it also gets each distinct tool
            // number read on a ToolStatusChanged event.
            this.ActiveToolNumberObs = activeToolObs;

            // The pin's raw float is ignored and the rounded ActiveAttachment is read instead. For
            // example, 1.0 then 1.2 both give 1, so DistinctUntilChanged emits only once.
            var activeAttachmentObs = this.halComponent_.ActiveAttachment.ValueObs
                .ObserveOn(this.schedulerProvider_.Immediate)
                .Select(_ => this.ActiveAttachment)
                .DistinctUntilChanged()
                .Publish(this.ActiveAttachment);
            this.ActiveAttachmentObs = activeAttachmentObs;

            // Re-reads Enabled, which is io_.Ready, each time that value is reported, and emits
            // only on a real change.
            var enabledObs = this.WhenAnyValue(x => x.io_.Ready)
                .ObserveOn(this.schedulerProvider_.Immediate)
                .Select(_ => this.Enabled)
                .DistinctUntilChanged()
                .Publish(this.Enabled);
            this.EnabledObs = enabledObs;

            // Second half of the change handshake. Execute sets tool-changed when the operator
            // confirms, and when HAL drops change-tool this clears tool-changed so the next change
            // starts from false. A true value does nothing here.
            var toolChange = this.halComponent_.ChangeTool.ValueObs
                .ObserveOn(this.schedulerProvider_.Immediate)
                .Subscribe(x =>
                {
                    if (!x)
                    {
                        // Reset the 'changed' pin since the change sequence completed
                        halComponent_.ToolChanged.SetValue(false);
                    }
                });

            // Prepare requests are acknowledged by mirroring prep-tool into tool-prepared, so
            // tool-prepared follows the request up and down without waiting for the operator. A
            // Prepared command in Execute sets it true as well.
            var toolPrepare = this.halComponent_.PrepareTool.ValueObs
                .ObserveOn(this.schedulerProvider_.Immediate)
                .Subscribe(x =>
                {
                    halComponent_.ToolPrepared.SetValue(x);
                });

            // Any new Config, including one rebuilt from parameter 4927, is written back out as NC
            // parameters and to the skip-move pin.
            var configSubscription = this.WhenAnyValue(x => x.Config)
                .ObserveOn(this.schedulerProvider_.Immediate)
                .Subscribe((x) =>
                {
                    this.SyncParameters();
                });

            // Only parameter 4927, the slot SyncParameters fills with the probe's Z position,
            // feeds back into Config.
            var paramSubscription = this.parameters_.Connect(x => x.Address == 4927)
                .Subscribe(changes =>
                {
                    foreach (var change in changes)
                    {
                        // Removals and moves are skipped, which leaves Config's Z as it was.
                        if (change.Reason == ChangeReason.Add ||
                            change.Reason == ChangeReason.Update ||
                            change.Reason == ChangeReason.Refresh)
                        {
                            // If SyncParameters' own write of 4927 comes back through the cache,
                            // the Z compare in UpdateConfigFromParameter finds it equal and the
                            // cycle stops.
                            this.UpdateConfigFromParameter(change.Current);
                        }
                    }
                });

            // Pushes the current state before the observables are connected; while Config is null
            // this writes all zeros, including a probe flag of 0.
            this.SyncParameters();

            // Connect observables
            var subscriptions = new CompositeDisposable();
            // Connect starts the shared upstream subscriptions only now, after all setup, so any
            // earlier subscriber sees the initial values given to Publish.
            subscriptions.Add(activeToolObs.Connect());
            subscriptions.Add(activeAttachmentObs.Connect());
            subscriptions.Add(enabledObs.Connect());
            subscriptions.Add(toolChange);
            subscriptions.Add(toolPrepare);
            subscriptions.Add(configSubscription);
            subscriptions.Add(paramSubscription);
            // A single handle, so Dispose can release every subscription at once.
            this.cleanup_ = subscriptions;
        }

        /// <summary>
        /// A null config is ignored and the current Config is kept. Otherwise Config becomes a copy
        /// converted to the machine units, and the property change triggers SyncParameters through
        /// the constructor's subscription.
        /// </summary>
        public void AssignConfig(ToolChangerConfig config)
        {
            if (config == null)
            {
                return;
            }

            this.Config = config.GetInNewUnits(this.machineLinearUnits_, this.machineAngularUnits_);
        }

        /// <summary>
        /// Updates the tool change config from a parameter change.
        /// </summary>
        /// <param name="par">The par.</param>
        private void UpdateConfigFromParameter(NcParameter par)
        {
            // Nothing is updated without a parameter, a Config and a probe config, so a 4927 write
            // alone cannot create a config.
            if (par == null || this.Config?.ProbeConfig == null)
            {
                return;
            }

            if (par.Address == 4927)
            {
                // Z is compared with the same scaled tolerance ToolProbeConfig uses for its
                // values. Only a real difference rebuilds Config, which keeps the parameter
                // write-back from looping.
                if (!Config.ProbeConfig.Position.Value.Position.Z.IsEqual(par.Value, Math.Pow(10, 6)))
                {
                    var updatedPosition = Config.ProbeConfig.Position.Value.Position;
                    updatedPosition.Z = par.Value;
                    // A new ToolChangerConfig is built so that the Config setter raises a change.
                    // The manual change location, auto-accept flag, probe units, feeds, dwell and
                    // shift direction are copied unchanged, and only Z takes the parameter value.
                    Config = new ToolChangerConfig(
                        Config.ManualChangeLocation.Value,
                        Config.AutomaticallyAcceptManualChange.Value,
                        new ToolProbeConfig(
                            new UnitizedPosition(
                                Config.ProbeConfig.Position.Value.LinearUnits,
                                Config.ProbeConfig.Position.Value.AngularUnits,
                                updatedPosition),
                            Config.ProbeConfig.HighFeed.Value,
                            Config.ProbeConfig.LowFeed.Value,
                            Config.ProbeConfig.RetryDwellTimeSeconds.Value,
                            Config.ProbeConfig.ShiftDirection.Value));
                }
            }
        }

        /// <summary>
        /// Syncs the parameters used with tooling calculations.
        /// </summary>
        private void SyncParameters()
        {
            // The skip-move pin follows AutomaticallyAcceptManualChange and is false when there is
            // no Config.
            this.halComponent_.ManualChangeSkipMoveOverride.SetValue(this.Config?.AutomaticallyAcceptManualChange.Value ?? false);

            var par = new List<NcParameter>();
            // The manual change location goes to 4900 (X) and 4901 (Y); the post-increment
            // advances the address after each Add.
            var paramsNeeded = TOOL_CHANGER_PARAM_BASE;
            par.Add(new NcParameter(paramsNeeded++, this.Config?.ManualChangeLocation.Value.Position.X ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, this.Config?.ManualChangeLocation.Value.Position.Y ?? 0.0));

            var ttsConfig = this.Config?.ProbeConfig;
            // The probe block restarts at 4920, which is 1 when a probe config exists and 0
            // otherwise. X, high feed and low feed go to 4921–4923, Y and both feeds to 4924–4926,
            // Z and both feeds to 4927–4929, shift direction to 4930 and retry dwell to 4931. The
            // two feeds repeat once per axis.
            paramsNeeded = TOOL_PROBE_PARAM_BASE;
            par.Add(new NcParameter(paramsNeeded++, ttsConfig != null ? 1 : 0));

            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.Position.Value.Position.X ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.HighFeed.Value ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.LowFeed.Value ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.Position.Value.Position.Y ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.HighFeed.Value ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.LowFeed.Value ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.Position.Value.Position.Z ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.HighFeed.Value ?? 0.0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.LowFeed.Value ?? 0.0));
            // The enum is written as its integer value. Without a probe config the
            // null-conditional makes the test false, and 0 is written.
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.ShiftDirection.Value != null ? (int)ttsConfig.ShiftDirection.Value : 0));
            par.Add(new NcParameter(paramsNeeded++, ttsConfig?.RetryDwellTimeSeconds.Value ?? 0.0));
            // All fourteen parameters go out in one command on every sync, even if only one value
            // changed.
            this.paramHandler_.Execute(new NcParameterCommand(par));
        }

        /// <inheritdoc/>
        public void Execute(MachineManualToolChangeCommand command)
        {
            // A null command is ignored, as is any response other than Prepared or Changed.
            if (command == null)
            {
                return;
            }

            if (command.Response == MachineToolChangeCommandResponse.Prepared)
            {
                // Assuming the setting of the tool number has been done
                // Let halcomp know we are prepared after a manual operator change
                this.halComponent_.ToolPrepared.SetValue(true);
            }
            else if (command.Response == MachineToolChangeCommandResponse.Changed)
            {
                // Let HAL know that we are officially switched over after a manual change
                this.halComponent_.ToolChanged.SetValue(true);
            }
        }

        /// <summary>
        /// Standard dispose pattern; a second call finds disposed_ set and does nothing.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposed_)
            {
                if (disposing)
                {
                    // Only the subscriptions are released; the HAL component, I/O topic and
                    // parameter cache passed in are left alone.
                    this.cleanup_.Dispose();
                }

                this.disposed_ = true;
            }
        }
    }
}
