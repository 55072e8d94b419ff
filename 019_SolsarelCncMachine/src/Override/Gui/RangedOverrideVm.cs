/*
 * Holds one override control: an integer up/down input, the override type it stands for, a
 * visibility flag, and an Enabled property that follows the supplied boolean stream on the
 * dispatcher while the view model is active.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Override.Gui
{
    public class RangedOverrideVm : VmBase
    {
        private readonly ISchedulerProvider schedulerProvider_;
        private readonly IObservable<bool> enabledObs_;
        private ObservableAsPropertyHelper<bool> enabledHelper_;

        public MachineOverrideType OverrideType { get; }
        public IntInputUpDownTextBoxVm OverrideInput { get; }
        /// <summary>
        /// Reads the helper created during activation, so its value follows enabledObs only once
        /// the view model has been activated.
        /// </summary>
        public bool Enabled { get { return enabledHelper_.Value; } }
        private bool isVisible_ = true;
        public bool IsVisible
        {
            get { return isVisible_; }
            set { this.RaiseAndSetIfChanged(ref isVisible_, value); }
        }

        public RangedOverrideVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            MachineOverrideType overrideType,
            IObservable<bool> enabledObs)
            : base(schedulerProvider, translator)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException("schedulerProvider");
            OverrideType = overrideType;
            enabledObs_ = enabledObs ?? throw new ArgumentNullException("enabledObs");
            // The input is created here so the owner can set its range and starting value right
            // after construction.
            OverrideInput = new IntInputUpDownTextBoxVm(schedulerProvider, translator);

            this.WhenActivated(disposables =>
            {
                // ToProperty raises a change notification for Enabled on each value; the helper is
                // disposed on deactivation and a new one is made on the next activation.
                enabledHelper_ = enabledObs_
                    .ObserveOn(schedulerProvider_.Dispatcher)
                    .ToProperty(this, x => x.Enabled)
                    .DisposeWith(disposables);
            });
        }
    }
}
