/*
 * Shows program statistics: the pierce count of the active NC document and the current and last
 * cycle times. All subscriptions are made inside WhenActivated and disposed on deactivation. Each
 * update is moved to the dispatcher before it touches the child view models. Subclasses can add
 * their own activation-scoped subscriptions by overriding Activated.
 */
using Solsarel.Cnc.Interp;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    public class MachineNcStatisticsVm : VmBase
    {
        private readonly ICycleTimeProvider cycleTimeProvider_;
        private readonly INcProgramWorkspace ncWorkspace_;

        public MachineNcStatisticsVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            ICycleTimeProvider cycleTimeProvider,
            INcProgramWorkspace ncWorkspace)
            :
            base(schedulerProvider, translator)
        {
            Title = Translator.Translate("Program Statistics");
            this.cycleTimeProvider_ = cycleTimeProvider ?? throw new ArgumentNullException(nameof(cycleTimeProvider));
            this.ncWorkspace_ = ncWorkspace ?? throw new ArgumentNullException(nameof(ncWorkspace));
            PierceCountVm = new TitledValueVm<int> { Title = Translator.Translate("Pierce Count") };

            CurrentCycleTimeVm = new TitledValueVm<string> { Title = Translator.Translate("Cycle Time") };
            LastCycleTimeVm = new TitledValueVm<string> { Title = Translator.Translate("Last Cycle Time") };

            this.WhenActivated(disposables =>
            {
                // Each change of active document refreshes ProgramHasPierces and sets the pierce
                // count, using 0 when no document is open.
                this.WhenAnyValue(x => x.ncWorkspace_.ActiveDocument)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(doc =>
                    {
                        this.RaisePropertyChanged(nameof(ProgramHasPierces));
                        if (doc != null)
                        {
                            PierceCountVm.Value = doc.PlasmaPierceCount;
                        }
                        else
                        {
                            PierceCountVm.Value = 0;
                        }
                    })
                    .DisposeWith(disposables);

                cycleTimeProvider_.CycleTimeSecondsObs
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(cycletime =>
                    {
                        // Seconds are shown as hours:minutes:seconds, e.g. 3725 gives "01:02:05".
                        // The format has no days, so 90000 seconds shows as "01:00:00".
                        var timespan = TimeSpan.FromSeconds(cycletime);
                        CurrentCycleTimeVm.Value = timespan.ToString(@"hh\:mm\:ss", Translator.FormatProvider);
                    })
                    .DisposeWith(disposables);

                cycleTimeProvider_.LastCycleTimeSecondsObs
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(cycletime =>
                    {
                        var timespan = TimeSpan.FromSeconds(cycletime);
                        LastCycleTimeVm.Value = timespan.ToString(@"hh\:mm\:ss", Translator.FormatProvider);
                    })
                    .DisposeWith(disposables);

                // Runs after the built-in subscriptions and receives the same disposables, so
                // anything a subclass adds ends at deactivation.
                Activated(disposables);
            });
        }

        protected virtual void Activated(CompositeDisposable disposables)
        {
        }

        public TitledValueVm<string> CurrentCycleTimeVm { get; }

        public TitledValueVm<string> LastCycleTimeVm { get; }

        public TitledValueVm<int> PierceCountVm { get; }

        /// <summary>
        /// False when no document is active. The value is read on demand and re-raised whenever the
        /// active document changes.
        /// </summary>
        public bool ProgramHasPierces => ncWorkspace_.ActiveDocument?.ProgramHasPlasma ?? false;
    }
}
