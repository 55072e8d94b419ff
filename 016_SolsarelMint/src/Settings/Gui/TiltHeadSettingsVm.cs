/*
 * Settings page that wraps a tilt head config editor. Each activation loads the controller's
 * current config into the editor. Every non-null model the editor then holds is pushed back to the
 * controller, so edits take effect without an explicit save.
 */
namespace Solsarel.Mint.Settings.Gui;

using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core.Gui;
using ReactiveUI;

public class TiltHeadSettingsVm : VmBase, ISettingsVm
{
    private readonly EditingVmCommonServices services_;
    private readonly TiltHeadController tiltHeadController_;
    public Solsarel.Cnc.Machine.Attachments.Gui.TiltHeadConfigVm TiltHeadConfigVm { get; }

    public TiltHeadSettingsVm(EditingVmCommonServices services, TiltHeadController tiltHeadController)
        : base(services.SchedulerProvider, services.Translator)
    {
        services_ = services ?? throw new ArgumentNullException(nameof(services));
        tiltHeadController_ = tiltHeadController ?? throw new ArgumentNullException(nameof(tiltHeadController));
        Title = Translator.Translate("Tilt Head");
        TiltHeadConfigVm = new Solsarel.Cnc.Machine.Attachments.Gui.TiltHeadConfigVm(services, tiltHeadController);

        this.WhenActivated(disposables =>
        {
            // The config must be assigned before subscribing. WhenAnyValue emits the current Model
            // on subscribe, so the config just loaded is handed straight back to AssignConfig
            // once.
            TiltHeadConfigVm.AssignModel(tiltHeadController_.TiltHeadConfig);
            this.WhenAnyValue(x => x.TiltHeadConfigVm.Model)
                .ObserveOn(SchedulerProvider.Dispatcher)
                .Subscribe(model =>
                {
                    // A null model, such as one before any assignment, is never passed to the
                    // controller.
                    if (model is not null)
                    {
                        tiltHeadController_.AssignConfig(model);
                    }
                })
                .DisposeWith(disposables);
        });
    }
}
