/*
 * Wraps another notification service, merges its stream with locally published notifications and
 * keeps a bounded history of them. The merged stream is published and ref-counted, and the
 * constructor subscribes at once, so the upstream connection stays open for the service's lifetime
 * and every later subscriber shares it. That subscriber appends non-blank notifications that are
 * not yet logged to history_, trimming the oldest entry at the limit. Dispose completes the local
 * subject and ends the history subscription.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using DynamicData;
using DynamicData.Alias;
using DynamicData.Binding;

namespace Solsarel.Cnc.Machine.Notifications
{
    public class LoggingNotificationService : ReactiveObject, INotificationService, ILoggingService<Notification>, IDisposable
    {
        private bool disposed_;
        private readonly IDisposable cleanup_;

        private readonly INotificationService notificationService_;
        private readonly Subject<Notification> localNotifications_ = new Subject<Notification>();
        /// <summary>
        /// Notification does not override equality, so the Contains check below rejects only the
        /// same instance a second time, not an equal copy.
        /// </summary>
        private readonly SourceList<Notification> history_ = new SourceList<Notification>();

        private int maximumLogLength_ = 1000;
        public int MaximumLogLength
        {
            get => maximumLogLength_;
            set => this.RaiseAndSetIfChanged(ref maximumLogLength_, value);
        }

        public IObservableList<Notification> History => history_.AsObservableList();

        public IObservable<Notification> Notifications { get; }

        public LoggingNotificationService(INotificationService notificationService)
        {
            notificationService_ = notificationService ?? throw new ArgumentNullException(nameof(notificationService));
            Notifications = notificationService_.Notifications.Merge(localNotifications_).Publish().RefCount();

            var noteSubscriber = Notifications.Subscribe(note =>
            {
                if ((note != null) 
                    && (!string.IsNullOrWhiteSpace(note.Message))
                    && (!history_.Items.Contains(note)))
                {
                    history_.Edit(innerlist =>
                    {
                        // One removal per add: at the default 1000, adding the 1001st drops index
                        // 0 and keeps the count at 1000. Lowering MaximumLogLength below the
                        // current count does not shrink the list.
                        if (innerlist.Count >= MaximumLogLength)
                        {
                            innerlist.RemoveAt(0);
                        }

                        innerlist.Add(note);
                    });
                }
            });

            cleanup_ = new CompositeDisposable(noteSubscriber);
        }

        public void AppendRangeToHistory(IEnumerable<Notification> notifications)
        {
            // Adds every item as given, without publishing them and without the null,
            // blank-message, duplicate and length checks that the constructor's subscriber
            // applies.
            history_.Edit(innerlist => innerlist.Add(notifications));
        }

        public void Publish(Notification notification)
        {
            // Nulls are dropped here; published items reach the history through the merged
            // Notifications stream.
            if (notification != null)
            {
                localNotifications_.OnNext(notification);
            }
        }

        public void PublishRange(IEnumerable<Notification> notifications)
        {
            if (notifications == null) return;

            foreach(var item in notifications)
            {
                Publish(item);
            }
        }

        public void ClearHistory()
        {
            history_.Clear();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed_)
            {
                if (disposing)
                {
                    history_.Dispose();
                    localNotifications_.OnCompleted();
                    localNotifications_.Dispose();
                    cleanup_.Dispose();
                }
                disposed_ = true;
            }
        }
    }
}
