/*
 * Drives the rapid, feed and spindle override controls, each a RangedOverrideVm holding an integer
 * percent input. While the view is active, override factors from IOverrideStatus arrive on the
 * dispatcher and are shown as rounded percent, and every input change is sent back as a
 * MachineOverrideCommand with the percent times 0.01 and Enable true. Feed and spindle maxima are
 * computed from the status maxima at construction and computed again whenever the command handler
 * reports enabled.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Override.Gui
{
    public class MachineOverrideVm :
        ReactiveObject,
        IActivatableViewModel
    {
        private readonly IOverrideStatus status_;
        private readonly ICommandHandler<MachineOverrideCommand> command_;
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly ITranslationProvider translator_;

        public RangedOverrideVm RapidOverrideVm { get; }
        public RangedOverrideVm FeedOverrideVm { get; }
        public RangedOverrideVm SpindleOverrideVm { get; }
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        private string title_;
        public string Title
        {
            get { return title_; }
            set { this.RaiseAndSetIfChanged(ref title_, value); }
        }

        public MachineOverrideVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            IOverrideStatus status,
            ICommandHandler<MachineOverrideCommand> command)
        {
            status_ = status ?? throw new ArgumentNullException(nameof(status));
            command_ = command ?? throw new ArgumentNullException(nameof(command));
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            translator_ = translator ?? throw new ArgumentNullException(nameof(translator));

            // Titles go through the translator so the labels follow the active language.
            Title = translator_.Translate("Override");

            // Rapid has no separate enable stream in IOverrideStatus, so its control follows the
            // handler's EnabledObs and its range is fixed at 0 to 100 percent.
            RapidOverrideVm = new RangedOverrideVm(
                schedulerProvider_,
                translator_,
                MachineOverrideType.Rapid,
                command_.EnabledObs)
                { Title = translator_.Translate("Rapid") };
            RapidOverrideVm.OverrideInput.MinValue = 0;
            RapidOverrideVm.OverrideInput.MaxValue = 100;
            RapidOverrideVm.OverrideInput.TickFrequency = 1;
            // The inputs start at 100 percent, a factor of 1.0, until status values arrive after
            // activation.
            RapidOverrideVm.OverrideInput.SetValue(100);

            FeedOverrideVm = new RangedOverrideVm(
                schedulerProvider_,
                translator_,
                MachineOverrideType.Feed,
                status_.FeedOverrideEnabledObs)
                { Title = translator_.Translate("Feed") };
            FeedOverrideVm.OverrideInput.MinValue = 0;
            // The maximum is the status factor in percent, for example MaxFeedOverride 1.2 gives
            // 120; this is the value at construction time, which the enabled subscription below
            // updates later.
            FeedOverrideVm.OverrideInput.MaxValue = (int)Math.Round(status_.MaxFeedOverride * 100);
            FeedOverrideVm.OverrideInput.TickFrequency = 1;
            FeedOverrideVm.OverrideInput.SetValue(100);

            SpindleOverrideVm = new RangedOverrideVm(
                schedulerProvider_,
                translator_,
                MachineOverrideType.SpindleSpeed,
                status_.SpindleOverrideEnabledObs)
                { Title = translator_.Translate("Spindle") };
            SpindleOverrideVm.OverrideInput.MinValue = 0;
            SpindleOverrideVm.OverrideInput.MaxValue = (int)Math.Round(status_.MaxSpindleOverride * 100);
            SpindleOverrideVm.OverrideInput.TickFrequency = 1;
            SpindleOverrideVm.OverrideInput.SetValue(100);

            // Everything registered here is disposed on deactivation and registered again on the
            // next activation.
            this.WhenActivated(disposables =>
            {
                /* control behavior when machine changes states. */
                command_.EnabledObs
                    .Subscribe(rdy =>
                    {
                        // Maxima are read again only on a true value, so config limits that become
                        // known once the machine is ready reach the inputs.
                        if (rdy)
                        {
                            /* fetch overrides values */
                            FeedOverrideVm.OverrideInput.MaxValue = (int)Math.Round(status_.MaxFeedOverride * 100);
                            SpindleOverrideVm.OverrideInput.MaxValue = (int)Math.Round(status_.MaxSpindleOverride * 100);
                        }
                    })
                    .DisposeWith(disposables);

                // Status factors become percent with rounding, for example 0.85 becomes 85, and
                // are applied on the dispatcher because they change UI-bound inputs.
                status_.RapidOverrideObs
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .Subscribe(x => RapidOverrideVm.OverrideInput.SetValue((int)Math.Round(x * 100)))
                    .DisposeWith(disposables);

                status_.FeedOverrideObs
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .Subscribe(x => FeedOverrideVm.OverrideInput.SetValue((int)Math.Round(x * 100)))
                    .DisposeWith(disposables);

                status_.SpindleOverrideObs
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .Subscribe(x => SpindleOverrideVm.OverrideInput.SetValue((int)Math.Round(x * 100)))
                    .DisposeWith(disposables);

                /* typical rapid command will be ON */
                this.WhenAnyValue(x => x.RapidOverrideVm.OverrideInput.Value)
                    .Subscribe(x => command_.Execute(new MachineOverrideCommand(MachineOverrideType.Rapid, x * 0.01, true)))
                    .DisposeWith(disposables);

                // Values set from the status streams above also pass through here and are sent
                // back as commands.
                this.WhenAnyValue(x => x.FeedOverrideVm.OverrideInput.Value)
                    .Subscribe(x => command_.Execute(new MachineOverrideCommand(MachineOverrideType.Feed, x * 0.01, true)))
                    .DisposeWith(disposables);

                // Same mapping for the spindle input, sent as the SpindleSpeed type.
                this.WhenAnyValue(x => x.SpindleOverrideVm.OverrideInput.Value)
                    .Subscribe(x => command_.Execute(new MachineOverrideCommand(MachineOverrideType.SpindleSpeed, x * 0.01, true)))
                    .DisposeWith(disposables);
            });
        }
    }
}
