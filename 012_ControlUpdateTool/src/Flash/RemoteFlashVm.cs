/*
 * View model that starts flash preparation on RemoteFlashHandler and reports the handler's
 * FlashConfigured flag as translated Yes or No text.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using ControlUpdateTool.Control;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;

namespace ControlUpdateTool.Flash
{
    public class RemoteFlashVm : VmBase
    {
        private readonly RemoteFlashHandler flashHandler_;

        public ReactiveCommand<Unit, Unit> PrepareFlash { get; private set; }
        public string PrepareFlashTitle => Translator.Translate("Prepare Flash");

        public string FlashPreparedTitle => Translator.Translate("Flash Prepared");
        /// <summary>
        /// Computed on every read, so the view refreshes it only when the PropertyChanged raised
        /// below fires.
        /// </summary>
        public string FlashPrepared => flashHandler_.FlashConfigured ? Translator.Translate("Yes") : Translator.Translate("No");

        public RemoteFlashVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, RemoteFlashHandler flashHandler)
            : base(schedulerProvider, translator)
        {
            flashHandler_ = flashHandler ?? throw new ArgumentNullException(nameof(flashHandler));

            this.WhenActivated(disposables =>
            {
                // The command is rebuilt on each activation and is enabled only while the
                // handler's EnabledObs reports true, observed on the dispatcher.
                PrepareFlash = ReactiveCommand.Create(() =>
                    {
                        flashHandler_.Execute(new PrepareFlashCommand());
                    },
                    flashHandler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
                PrepareFlash.DisposeWith(disposables);

                // The handler sets FlashConfigured from a background task, so the change is moved
                // to the dispatcher before FlashPrepared is announced. WhenAnyValue also fires
                // once on activation, which refreshes the text then.
                this.WhenAnyValue(x => x.flashHandler_.FlashConfigured)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(_ => this.RaisePropertyChanged(nameof(FlashPrepared)))
                    .DisposeWith(disposables);
            });
        }
    }
}
