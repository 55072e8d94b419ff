using System;

namespace Bellefen.Service
{
    /// <summary>
    /// A launcher command the controller refused, with its reason.
    /// </summary>
    public class LauncherCommandErrorEventArgs : EventArgs
    {
        public LauncherCommandErrorEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }
}
