/*
 * Exposes the tube stabilizer's enable flag to the settings GUI as a titled checkbox value. Each
 * activation first loads the flag from the HAL component's TubeStabilizerEnable pin. It then
 * starts a watch on EnableVm.Value that writes each change back to that pin and to the settings
 * model. The watch is registered in the activation's disposables, so it ends on deactivation.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
    public class TubeStabilizerSettingsVm
        : VmBase,
            ISettingsVm
    {
        private readonly TubeStabilizerHalComponent tubeHalComponent_;
        private readonly TubeStabilizerSettings settings_;

        public TitledValueVm<bool> EnableVm { get; private set; }

        public TubeStabilizerSettingsVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            TubeStabilizerHalComponent tubeHalComponent,
            TubeStabilizerSettings settings
        )
            : base(schedulerProvider, translator)
        {
            // Both dependencies are required, so a null fails construction rather than a later pin
            // or settings access.
            this.tubeHalComponent_ = tubeHalComponent ?? throw new ArgumentNullException(nameof(tubeHalComponent));
            this.settings_ = settings ?? throw new ArgumentNullException(nameof(settings));

            Title = Translator.Translate("Tube Stabilizer");

            EnableVm = new TitledValueVm<bool> 
            { 
                Title = Translator.Translate("Enable Stabilizer")
            };

            this.WhenActivated(disposables =>
            {
                // Loading comes before the watch is connected, so the initial pin value is
                // assigned while nothing is yet watching EnableVm.
                UpdateVms();
                ConnectOutputObservables(disposables);
            });
        }

        private void UpdateVms()
        {
            // The starting state comes from the pin, not from settings_, which this class only
            // ever writes.
            EnableVm.Value = tubeHalComponent_.TubeStabilizerEnable.Value;
        }

        private void ConnectOutputObservables(CompositeDisposable disposables)
        {
            this.WatchVmValue(
                SchedulerProvider, 
                x => x.EnableVm.Value, 
                x => 
                {
                    // 1. Update the Hardware Pin
                    tubeHalComponent_.TubeStabilizerEnable.SetValue(x);
                    
                    // 2. Update the Settings Model
                    settings_.Enabled = x;
                }, 
                disposables,
                250d
            );
        }
    }
}
