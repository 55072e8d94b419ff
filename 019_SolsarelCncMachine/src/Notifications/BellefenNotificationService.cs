/*
 * Turns each RemoteMessageReceived event of the message service into one Notification, stamped
 * with the UTC time at which the event is handled. Notifications is cold: each subscriber attaches
 * its own handler and detaches it on dispose. Messages raised while nothing is subscribed are
 * therefore not kept.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Bellefen.Core;
using Bellefen.Service;

namespace Solsarel.Cnc.Machine.Notifications
{
    /// <summary>
    /// The controller's operator and NML messages as notifications: the first note is the message
    /// and the others are the details.
    /// </summary>
    public class BellefenNotificationService : INotificationService
    {
        public BellefenNotificationService(IRemoteMessageService messageService)
        {
            if (messageService == null) throw new ArgumentNullException(nameof(messageService));

            // For example, notes "a", "b", "c" give Message "a" and Details "b" and "c" on
            // separate lines. With one note, Details is empty; with no notes, Message is null.
            Notifications = Observable.FromEventPattern<RemoteMessageEventArgs>(
                    h => messageService.RemoteMessageReceived += h,
                    h => messageService.RemoteMessageReceived -= h)
                .Select(e => new Notification
                {
                    Type = GetNotificationType(e.EventArgs.Type),
                    Message = e.EventArgs.Notes.FirstOrDefault(),
                    Details = string.Join(Environment.NewLine, e.EventArgs.Notes.Skip(1)),
                    UtcTimestamp = DateTime.UtcNow,
                });
        }

        public IObservable<Notification> Notifications { get; }

        private static NotificationType GetNotificationType(RemoteMessageType type)
        {
            switch (type)
            {
                case RemoteMessageType.NmlError:
                case RemoteMessageType.OperatorError:
                    return NotificationType.Error;
                case RemoteMessageType.NmlDisplay:
                case RemoteMessageType.OperatorDisplay:
                    return NotificationType.Display;
                case RemoteMessageType.None:
                    return NotificationType.None;
                // Any type not listed above is shown as plain text.
                default:
                    return NotificationType.Text;
            }
        }
    }
}
