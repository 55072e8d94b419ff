/*
 * Tab view model wrapping a NotificationsHistoryVm that reflects the notification history count in
 * its icon and tooltip. The constructor sets the initial state from the current count. It then
 * subscribes to History.CountChanged on the dispatcher scheduler and updates IconKey and Tooltip
 * on each change. Disposing ends that subscription.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using System;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core;
using Solsarel.Cnc.Machine.Notifications.Gui;
using Solsarel.Cnc.Machine.Notifications;

namespace Solsarel.Mint.Workspaces
{
    public class NotificationsTabVm : TabVm, IDisposable
    {
        private bool disposed_ = false;

        private readonly IDisposable cleanup_;
        private readonly ITranslationProvider translator_;
        private readonly ISchedulerProvider schedulerProvider_;

        private readonly ILoggingService<Notification> notificationService_;

        private const string NOTE_TEXT = "Machine Notifications";


        /// <summary>
        /// Read only at construction and when the count changes, so assigning a new kind shows up
        /// on the next count change.
        /// </summary>
        public string IconKindNoNotifications { get; set; } = "BellOutline";

        public string IconKindNotifications { get; set; } = "BellRing";

        public NotificationsTabVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, NotificationsHistoryVm vm, ILoggingService<Notification> notificationService)
            : base(vm)
        {
            schedulerProvider_ = schedulerProvider ?? throw new ArgumentNullException(nameof(schedulerProvider));
            translator_ = translator ?? throw new ArgumentNullException(nameof(translator));
            notificationService_ = notificationService ?? throw new ArgumentNullException(nameof(notificationService));


            IconKey = IconKindNoNotifications;
            Title = translator_.Translate("Notifications");
            Tooltip = $"{translator_.Translate(NOTE_TEXT)} ({notificationService.History.Count})"; ;
            // For example, a count of 3 selects IconKindNotifications and a tooltip of the
            // translated text followed by ' (3)'; a count of 0 returns to IconKindNoNotifications.
            cleanup_ = notificationService_.History.CountChanged.ObserveOn(schedulerProvider_.Dispatcher)
                .Subscribe((count) =>
                {
                    if (count > 0)
                    {
                        IconKey = IconKindNotifications;
                    }
                    else
                    {
                        IconKey = IconKindNoNotifications;
                    }

                    Tooltip = $"{translator_.Translate(NOTE_TEXT)} ({count})";

                    // Done.
                    return;
                });

        }

        public void Dispose()
        {
            // do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
        protected virtual void Dispose(bool disposing)
        {
            // disposed_ makes repeated Dispose calls do nothing, and the subscription is released
            // only on the disposing path.
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
