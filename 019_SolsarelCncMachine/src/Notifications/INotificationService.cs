using System;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine.Notifications
{
    /// <summary>
    /// A live stream of notifications raised by the machine.
    /// </summary>
    public interface INotificationService
    {
        IObservable<Notification> Notifications { get; }
    }
}
