/*
 * Backs the MDI entry box. The typed string and the Sync flag are read only when Send runs, then
 * put into a new MachineMdiCommand for the MDI handler. Send and Stop are each enabled by their
 * own handler's EnabledObs, observed on the dispatcher so their can-execute state changes on the
 * UI thread. LockKeys and UnlockKeys send a lock command to the key locker, with this view model
 * as the owner and true or false.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Mdi.Gui
{
    /// <summary>
    /// The MDI command line: sends the typed line to the MDI handler (shown in the history, with a
    /// file sync afterwards while ForceSync is set), stops the machine, and locks the machine keys
    /// while the line is being typed.
    /// </summary>
    public class MdiControlVm : VmBase
    {
        private readonly ICommandHandler<MachineMdiCommand> mdiHandler_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private string commandTitle_;
        private string mdiCommandString_ = string.Empty;
        /// <summary>
        /// Starts true, so each sent line carries forceSync: true until the operator clears the
        /// flag.
        /// </summary>
        private bool forceSync_ = true;

        public string CommandTitle
        {
            get => commandTitle_;
            set => this.RaiseAndSetIfChanged(ref commandTitle_, value);
        }

        public string MdiCommandString
        {
            get => mdiCommandString_;
            set => this.RaiseAndSetIfChanged(ref mdiCommandString_, value);
        }

        public bool ForceSync
        {
            get => forceSync_;
            set => this.RaiseAndSetIfChanged(ref forceSync_, value);
        }

        public string SendTitle => Translator.Translate("Send");

        public string StopTitle => Translator.Translate("Stop");

        public string ForceSyncTitle => Translator.Translate("Sync");

        public ReactiveCommand<Unit, Unit> SendMdiCommand { get; }

        public ReactiveCommand<Unit, Unit> StopCommand { get; }

        public MdiControlVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            ICommandHandler<MachineMdiCommand> mdiHandler,
            ICommandHandler<LockKeysCommand> keyLocker,
            ICommandHandler<MachineStopCommand> stopHandler)
            : base(schedulerProvider, translator)
        {
            mdiHandler_ = mdiHandler ?? throw new ArgumentNullException(nameof(mdiHandler));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            // The stop handler is used only inside the Stop command's lambda, so it is checked
            // here and not kept in a field.
            if (stopHandler == null) throw new ArgumentNullException(nameof(stopHandler));

            CommandTitle = Translator.Translate("MDI Command");

            // hideFromHistory is false, so every sent line is marked for the history. The text box
            // is not cleared after sending, so the same line can be sent again.
            SendMdiCommand = ReactiveCommand.Create(
                () => mdiHandler_.Execute(new MachineMdiCommand(MdiCommandString, forceSync: ForceSync, hideFromHistory: false)),
                mdiHandler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

            StopCommand = ReactiveCommand.Create(
                () => stopHandler.Execute(new MachineStopCommand()),
                stopHandler.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));
        }

        /// <summary>
        /// Sends true with this instance as the owner; UnlockKeys sends false for the same owner.
        /// </summary>
        public void LockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, true));
        }

        public void UnlockKeys()
        {
            keyLocker_.Execute(new LockKeysCommand(this, false));
        }
    }
}
