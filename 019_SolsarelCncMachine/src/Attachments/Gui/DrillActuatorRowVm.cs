/*
 * Presents one shared output channel as an operator row whose button either forces the output on
 * or releases the override, while its text shows a boolean state supplied by the caller. The
 * constructor builds one can-execute stream that requires both the command handler and the
 * binding's override-enabled flag to be true. That stream drives both the command and the Enabled
 * property. A merged stream of override, output and state changes triggers a dispatcher-side
 * refresh that recomputes every display property from current values. The command, both
 * subscriptions and their lifetimes sit in one disposable group that Dispose releases.
 */
namespace Solsarel.Cnc.Machine.Attachments.Gui;

using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Core.Command;
using Solsarel.Core.Reactive;
using ReactiveUI;

/// <summary>
/// Operator row that forces or releases a shared output.
/// </summary>
public class DrillActuatorRowVm : ReactiveObject, IDisposable
{
    private readonly DeviceOutputOverrideBinding binding_;
    private readonly ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler_;
    /// <summary>
    /// Polled on every refresh; the values carried by stateObs are never read, so stateObs and this
    /// getter must describe the same signal.
    /// </summary>
    private readonly Func<bool> getState_;
    private readonly string trueText_;
    private readonly string falseText_;
    private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
    private bool disposed_;
    private bool enabled_;
    private bool forcedOn_;
    private string stateText_ = string.Empty;
    private string buttonText_ = "Force";

    public DrillActuatorRowVm(
        ISchedulerProvider schedulerProvider,
        string title,
        DeviceOutputOverrideBinding binding,
        ICommandHandler<MachineDeviceOutputOverrideCommand> commandHandler,
        IObservable<bool> stateObs,
        Func<bool> getState,
        string trueText,
        string falseText)
    {
        if (schedulerProvider is null)
            throw new ArgumentNullException(nameof(schedulerProvider));
        if (stateObs is null)
            throw new ArgumentNullException(nameof(stateObs));

        Title = title ?? throw new ArgumentNullException(nameof(title));
        binding_ = binding ?? throw new ArgumentNullException(nameof(binding));
        commandHandler_ = commandHandler ?? throw new ArgumentNullException(nameof(commandHandler));
        getState_ = getState ?? throw new ArgumentNullException(nameof(getState));
        trueText_ = trueText ?? throw new ArgumentNullException(nameof(trueText));
        falseText_ = falseText ?? throw new ArgumentNullException(nameof(falseText));

        // CombineLatest emits only once both sources have produced a value, so StartWith seeds the
        // override flag with its current value. Until the handler stream also emits, Enabled keeps
        // its default of false. Example: handler enabled true and override enabled false gives
        // false, and the button stays disabled.
        var canExecuteObs = Observable.CombineLatest(
                commandHandler_.EnabledObs,
                binding_.OverrideEnabled.ValueObs.StartWith(binding_.OverrideEnabled.Value),
                (handlerEnabled, overrideEnabled) => handlerEnabled && overrideEnabled)
            .ObserveOn(schedulerProvider.Dispatcher);

        ToggleOverride = ReactiveCommand.Create(
                execute: Toggle,
                canExecute: canExecuteObs)
            .DisposeWith(cleanup_);

        // Enabled is kept from the same stream so Toggle can check it as a second guard when the
        // command is invoked directly.
        canExecuteObs
            .Subscribe(enabled => Enabled = enabled)
            .DisposeWith(cleanup_);

        // Any emission from any of the three sources only signals a change. StartWith(false)
        // forces one extra refresh through the dispatcher right after subscribing, even if no
        // source ever emits.
        Observable.Merge(
                binding_.OverrideActive.ValueObs,
                binding_.Output.ValueObs,
                stateObs)
            .StartWith(false)
            .ObserveOn(schedulerProvider.Dispatcher)
            .Subscribe(_ => UpdateState())
            .DisposeWith(cleanup_);

        // Runs synchronously so all display properties hold real values before the constructor
        // returns, instead of waiting for the first dispatcher callback.
        UpdateState();
    }

    public string Title { get; }

    public ReactiveCommand<Unit, Unit> ToggleOverride { get; }

    public bool Enabled
    {
        get => enabled_;
        private set => this.RaiseAndSetIfChanged(ref enabled_, value);
    }

    public bool ForcedOn
    {
        get => forcedOn_;
        private set => this.RaiseAndSetIfChanged(ref forcedOn_, value);
    }

    public string StateText
    {
        get => stateText_;
        private set => this.RaiseAndSetIfChanged(ref stateText_, value);
    }

    public string ButtonText
    {
        get => buttonText_;
        private set => this.RaiseAndSetIfChanged(ref buttonText_, value);
    }

    private void Toggle()
    {
        if (!Enabled)
            return;

        // Example: OverrideActive true and Output true make ForcedOn true, so Release is sent.
        // Override active with the output false leaves ForcedOn false, so ForceOn is sent again.
        commandHandler_.Execute(new MachineDeviceOutputOverrideCommand(
            binding_.ChannelName,
            ForcedOn
                ? MachineDeviceOutputOverrideCommandType.Release
                : MachineDeviceOutputOverrideCommandType.ForceOn));
    }

    private void UpdateState()
    {
        StateText = getState_() ? trueText_ : falseText_;
        // Both conditions are needed: an active override that currently drives the output false
        // does not count as forced on.
        ForcedOn = binding_.OverrideActive.Value && binding_.Output.Value;
        ButtonText = ForcedOn ? "Release" : "Force";
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // Repeated Dispose calls do nothing after the first.
        if (disposed_) return;
        if (disposing) cleanup_.Dispose();

        disposed_ = true;
    }
}
