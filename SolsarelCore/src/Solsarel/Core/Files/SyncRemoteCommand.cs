using System;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// Asks for the local file repository and the controller's files to be synchronized; the
    /// callback, when given, gets the outcome.
    /// </summary>
    public class SyncRemoteCommand
    {
        public SyncRemoteDirection ExpectedChangeDirection { get; }

        public Action<SyncResult> Callback { get; }

        public SyncRemoteCommand(SyncRemoteDirection expectedChangeDirection, Action<SyncResult> callback = null)
        {
            ExpectedChangeDirection = expectedChangeDirection;
            Callback = callback;
        }
    }
}
