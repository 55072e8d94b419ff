using Solsarel.Core.Command;
using Solsarel.Core.Files;
using System;
using System.Reactive.Linq;

namespace Solsarel.Mint.Workspaces
{
    /// <summary>
    /// A close handler that doesnt allow a close. Useful in the main log.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class NoCloseCloseHandler<T> : ICommandHandler<CloseFileCommand<T>> where T : IFileSerializableObject
    {
        /// <summary>
        /// Both the flag and the observable are fixed to false, so any UI bound to this handler
        /// keeps close disabled.
        /// </summary>
        public bool Enabled => false;

        public IObservable<bool> EnabledObs => Observable.Return(false);

        /// <summary>
        /// This is a deliberate no-op in case Execute is invoked despite being disabled.
        /// </summary>
        public void Execute(CloseFileCommand<T> command)
        {
            // Closing is never allowed.
        }
    }
}
