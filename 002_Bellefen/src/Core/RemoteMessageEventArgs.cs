using System;
using System.Collections.Generic;
using System.Linq;

namespace Bellefen.Core
{
    /// <summary>
    /// An operator or NML message from the controller; the notes are copied.
    /// </summary>
    public class RemoteMessageEventArgs : EventArgs
    {
        public RemoteMessageEventArgs(RemoteMessageType type, IEnumerable<string> notes)
        {
            Type = type;
            Notes = notes.ToList().AsReadOnly();
        }

        public RemoteMessageType Type { get; }

        public IReadOnlyList<string> Notes { get; }
    }
}
