/*
 * Plain data for one notification: its type, message, optional details and a UTC timestamp.
 */
using System;
using Solsarel.Core.Command;

namespace Solsarel.Cnc.Machine.Notifications
{
    public class Notification
    {
        public NotificationType Type { get; set; }
        public string Message { get; set;  }
        public string Details { get; set; }

        public DateTime UtcTimestamp { get; set; }
    }
}
