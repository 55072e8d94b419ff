/*
 * Settings page with a single switch for drill purge. On activation the switch is loaded from the
 * drill HAL component's enable value. From then on, user changes go both to the component and to
 * the persisted DrillSettings.
 */
namespace Solsarel.Mint.Settings.Gui;

using System;
using System.Linq.Expressions;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

public class DrillSettingsVm : VmBase, ISettingsVm
{
    private readonly DrillHalComponent drillHalComponent_;
    private readonly DrillSettings settings_;

    public TitledValueVm<bool> EnableVm { get; private set; } = null!;

    public DrillSettingsVm(
        ISchedulerProvider schedulerProvider,
        ITranslationProvider translator,
        DrillHalComponent drillHalComponent,
        DrillSettings settings) : base(schedulerProvider, translator)
    {
        drillHalComponent_ = drillHalComponent ?? throw new ArgumentNullException(nameof(drillHalComponent));
        settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

        Title = Translator.Translate("Drill Attachment");
        EnableVm = new TitledValueVm<bool> { Title = Translator.Translate("Enable Drill Purge") };

        this.WhenActivated(disposables =>
        {
            // The value is loaded before the watcher connects, so the watcher starts from the
            // component's current value.
            UpdateVms();
            ConnectOutputObservables(disposables);
        });
    }

    private void UpdateVms()
    {
        EnableVm.Value = drillHalComponent_.DrillEnable.Value;
    }

    private void ConnectOutputObservables(System.Reactive.Disposables.CompositeDisposable disposables)
    {
        this.WatchVmValue(
            SchedulerProvider,
            x => x.EnableVm.Value,
            x =>
            {
                // The component pin and the saved setting get the same value, which keeps the live
                // state and the stored state equal; WatchVmValue is given a 250 ms delay for these
                // writes.
                drillHalComponent_.DrillEnable.SetValue(x);
                settings_.Enabled = x;
            },
            disposables,
            delayInMs: 250);
    }
}
