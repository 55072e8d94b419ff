/*
 * Shows the logged MDI command history as a list of view models for the UI. On activation it
 * connects to the logging service's history and moves changes onto the dispatcher. It then drops
 * null change sets, wraps each MachineMdiCommand in an MdiCommandVm and binds the result to
 * Entries; deactivation disposes that pipeline. ClearAll empties the shared service history, and
 * the bound list follows it.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using DynamicData;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Cnc.Machine.Mdi.Gui;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Notifications.Gui
{
    public class MdiHistoryVm : VmBase, IHistoryVm
    {
        private readonly ILoggingService<MachineMdiCommand> mdiHistory_;
        /// <summary>
        /// Filled by Bind on activation, so Entries is null until the view model is first
        /// activated.
        /// </summary>
        private ReadOnlyObservableCollection<VmBase> mdiCommandsRo_;
        
        public string ClearAllTitle => Translator.Translate("Clear All");

        public ReadOnlyObservableCollection<VmBase> Entries => mdiCommandsRo_;
        public ReactiveCommand<VmBase, Unit> DeleteEntry { get; }
        public ReactiveCommand<Unit, Unit> ClearAll { get; }

        private VmBase selectedEntry_;

        public VmBase SelectedEntry
        {
            get => selectedEntry_;
            set => this.RaiseAndSetIfChanged(ref selectedEntry_, value);
        }

        public MdiHistoryVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
            ILoggingService<MachineMdiCommand> mdiHistory)
            : base(schedulerProvider, translator)
        {
            mdiHistory_ = mdiHistory ?? throw new ArgumentNullException(nameof(mdiHistory));
            // Clears the service's own list, not Entries directly; the removal reaches Entries
            // through the bound subscription.
            ClearAll = ReactiveCommand.Create(() => { mdiHistory_.ClearHistory(); });

            this.WhenActivated(disposables =>
                {
                    Title = Translator.Translate("MDI Command History");

                    // DisposeMany disposes the transformed items that are disposable, either when
                    // they are removed or when this subscription ends.
                    mdiHistory_.History.Connect()
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Where(x => x != null)
                        .Transform(x => (VmBase) new MdiCommandVm(SchedulerProvider, translator, x))
                        .Bind(out mdiCommandsRo_)
                        .DisposeMany()
                        .Subscribe()
                        .DisposeWith(disposables);
                });
        }
    }
}
