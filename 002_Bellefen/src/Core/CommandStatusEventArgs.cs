/*
 * Event data carrying a ticket number, a command status and a message.
 */
namespace Bellefen.Core
{
    using System;

    public class CommandStatusEventArgs : EventArgs
    {
        public int TicketId { get; set; }
        public CommandStatusType CommandStatus { get; set; }
        public string Message { get; set; }
    }
}
