/*
 * Pops up the most recent notification. While active, it subscribes to the notification service on
 * the dispatcher, replaces LatestNotification with a new NotificationVm for each one, and sets
 * Visible; the Close command only hides the popup. Notifications that arrive while the view model
 * is inactive are not shown, and a newer notification replaces one that was never closed.
 */
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Cnc.Machine.Notifications;
using ReactiveUI;
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Notifications.Gui
{
    public class NotificationPopupVm : VmBase
    {
        private readonly INotificationService notificationService_;

        private bool visible_;

        public bool Visible
        {
            get => visible_;
            set => this.RaiseAndSetIfChanged(ref visible_, value);
        }

        private NotificationVm latestNofitication_;

        public NotificationVm LatestNotification
        {
            get => latestNofitication_;
            // Set only from the subscription below; each notification gets a fresh NotificationVm
            // rather than updating the old one.
            private set => this.RaiseAndSetIfChanged(ref latestNofitication_, value);
        }

        public ReactiveCommand<Unit, Unit> Close { get; private set; }

        public NotificationPopupVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator,
            INotificationService notificationService) 
            : base(schedulerProvider, translator)
        {
            notificationService_ = notificationService ?? throw new ArgumentNullException(nameof(notificationService));

            Title = Translator.Translate("New Notification");

            Close = ReactiveCommand.Create(() =>
            {
                // Leaves LatestNotification in place, so the last message stays until the next one
                // arrives.
                Visible = false;
            });

            this.WhenActivated(disposables =>
            {
                notificationService_.Notifications
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(x =>
                    {
                        LatestNotification = new NotificationVm(SchedulerProvider, Translator, x);
                        Visible = true;

                    }).DisposeWith(disposables);

            });
        }
    }
}
