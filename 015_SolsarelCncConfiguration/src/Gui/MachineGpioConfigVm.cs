/*
 * Edits one GPIO entry: its number, its direction, whether its output is inverted, and an instance
 * override string. A user edit in any input view model replaces Model with a new MachineGpioConfig
 * carrying that one changed value. Every Model change is pushed back into the inputs on the
 * dispatcher. The watchers are created inside WhenActivated, so edits only become new models while
 * the view is active.
 */
namespace Solsarel.Cnc.Configuration.Gui;

using Solsarel.Cnc.Configuration;
using Solsarel.Core.Gui;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

public class MachineGpioConfigVm : MachineEditableVmBase<MachineGpioConfig>
{
    public TitledIntTextBoxVm GpioNumVm { get; private set; }
    public TitledValueVm<bool> IsOutputVm { get; private set; }
    public TitledValueVm<bool> InvertOutputVm { get; private set; }
    public TitledValueVm<string> GpioInstanceOverrideVm { get; private set; }

    public MachineGpioConfigVm(EditingVmCommonServices services) : base(services)
    {
        Model = MachineGpioConfig.GetDefaultConfig();

        // The number input receives 0 and 256 as its last two arguments, a narrower pair than the
        // int.MaxValue used by the EtherCAT inputs.
        GpioNumVm = new TitledIntTextBoxVm(Translator.Translate(Model.GpioNum.Title), SchedulerProvider, Translator, 0, 256);
        IsOutputVm = new TitledValueVm<bool>() { Title = Translator.Translate(Model.IsOutput.Title) };
        InvertOutputVm = new TitledValueVm<bool>() { Title = Translator.Translate(Model.InvertOutput.Title) };
        GpioInstanceOverrideVm = new TitledValueVm<string>() { Title = Translator.Translate(Model.GpioInstanceOverride.Title) };

        this.WhenActivated(disposables =>
        {
            // When activated, the configuration might be different than what it
            // already was (different machine config). Make sure we show the
            // correct values.
            UpdateVmsWithConfig(Model);

            this.WatchVmValue(SchedulerProvider, x => x.GpioNumVm.UserInput.Value, gpionum =>
            {
                // Unlike the EtherCAT view models, every watcher here tolerates a null Model. In
                // that case the guard is skipped and missing fields fall back to number 0, output
                // true, invert false and an empty override.
                if(Model != null && gpionum == Model.GpioNum.Value)
                {
                    // Ignore change that came from the model.
                    return;
                }

                Model = new MachineGpioConfig(gpionum, Model?.IsOutput.Value ?? true, Model?.InvertOutput.Value ?? false, Model?.GpioInstanceOverride.Value ?? string.Empty);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.IsOutputVm.Value, isout =>
            {
                if(Model != null && isout == Model.IsOutput.Value)
                {
                    // Ignore change that came from the model.
                    return;
                }

                Model = new MachineGpioConfig(Model?.GpioNum.Value ?? 0, isout, Model?.InvertOutput.Value ?? false, Model?.GpioInstanceOverride.Value ?? string.Empty);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.InvertOutputVm.Value, invert =>
            {
                if(Model != null && invert == Model.InvertOutput.Value)
                {
                    // Ignore change that came from the model.
                    return;
                }

                Model = new MachineGpioConfig(Model?.GpioNum.Value ?? 0, Model?.IsOutput.Value ?? true, invert, Model?.GpioInstanceOverride.Value ?? string.Empty);
            }, disposables);

            this.WatchVmValue(SchedulerProvider, x => x.GpioInstanceOverrideVm.Value, gpioInstanceOverride =>
            {
                // The value is compared as typed, without trimming, so a whitespace-only edit
                // still produces a new model.
                if(Model != null && gpioInstanceOverride == Model.GpioInstanceOverride.Value)
                {
                    // Ignore change that came from the model.
                    return;
                }

                Model = new MachineGpioConfig(Model?.GpioNum.Value ?? 0, Model?.IsOutput.Value ?? true, Model?.InvertOutput.Value ?? false, gpioInstanceOverride);
            }, disposables);

            this.WhenAnyValue(x => x.Model)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(model =>
                {
                    UpdateVmsWithConfig(model);
                })
                .DisposeWith(disposables);
        });
    }

    /// <summary>
    /// Hands the model to the base first, then refreshes from Model rather than from the argument,
    /// so the inputs show whatever the base stored. A null Model leaves the inputs unchanged.
    /// </summary>
    public override void AssignModel(MachineGpioConfig model)
    {
        base.AssignModel(model);
        UpdateVmsWithConfig(Model);
    }

    /// <summary>
    /// Writes all four inputs. It is called at activation, on each Model change and from
    /// AssignModel.
    /// </summary>
    private void UpdateVmsWithConfig(MachineGpioConfig config)
    {
        if(config != null)
        {
            GpioNumVm.SetValue(config.GpioNum.Value);
            IsOutputVm.Value = config.IsOutput.Value;
            InvertOutputVm.Value = config.InvertOutput.Value;
            GpioInstanceOverrideVm.Value = config.GpioInstanceOverride.Value;
        }
    }
}
