/*
 * Collects the individual settings page view models into SettingsVms and tracks the one currently
 * shown in ActiveSettingsVm. While the page is active it holds a key locker and a remote
 * synchronizer, and both are disposed when it deactivates.
 */
using System;
using System.Reactive;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Linq.Expressions;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Files;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using ReactiveUI;


namespace Solsarel.Mint.Settings.Gui
{
    public class MainSettingsVm : VmBase
    {
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private readonly ICommandHandler<SyncRemoteCommand> remoteSynchronizer_;

        /// <summary>
        /// Filled once in the constructor, in the order the enumerable yields them; it is a plain
        /// list, so later changes raise no notifications.
        /// </summary>
        public List<VmBase> SettingsVms { get; } = new List<VmBase>();

        private VmBase activeSettingsVm_;
        public VmBase ActiveSettingsVm
        {
            get => activeSettingsVm_;
            // Raises a change notification only when the value differs, which the view's two-way
            // selection binding relies on.
            set => this.RaiseAndSetIfChanged(ref activeSettingsVm_, value);
        }

        public MainSettingsVm(ISchedulerProvider schedulerProvider,
                              ITranslationProvider translator,
                              ICommandHandler<LockKeysCommand> keyLocker,
                              ICommandHandler<SyncRemoteCommand> remoteSynchronizer,
                              IEnumerable<VmBase> settingsVms) : base(schedulerProvider, translator)
        {
            keyLocker_ = keyLocker ?? throw new ArgumentNullException("keyLocker");
            remoteSynchronizer_ = remoteSynchronizer ?? throw new ArgumentNullException("remoteSynchronizer");

            Title = Translator.Translate("Settings");

            if (settingsVms == null)
            {
                throw new ArgumentNullException("settingsVms");
            }

            foreach (VmBase settingsVm in settingsVms)
            {
                SettingsVms.Add(settingsVm);
            }
            
            this.WhenActivated(disposables =>
            {
                // Each activation creates fresh helpers; the locker is registered for disposal
                // before Lock is called, and the synchronizer is only created and registered, with
                // no further call here.
                new DisposableKeyLocker(keyLocker_)
                    .DisposeWith(disposables)
                    .Lock();
                new DisposableRemoteSynchronizer(remoteSynchronizer_)
                    .DisposeWith(disposables);
            });
        }
    }
}
