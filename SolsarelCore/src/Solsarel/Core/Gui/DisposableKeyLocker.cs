using System;
using Solsarel.Core.Command;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Locks and unlocks the machine keys for its owner through the key lock handler, e.g. while
    /// a text box has focus; disposing it unlocks the keys if they are still locked.
    /// </summary>
    public class DisposableKeyLocker : IDisposable
    {
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;
        private bool locked_;

        public DisposableKeyLocker(ICommandHandler<LockKeysCommand> keyLocker)
        {
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
        }

        public void Lock()
        {
            keyLocker_.Execute(new LockKeysCommand(this, true));
            locked_ = true;
        }

        public void Unlock()
        {
            keyLocker_.Execute(new LockKeysCommand(this, false));
            locked_ = false;
        }

        public void Dispose()
        {
            if (locked_)
            {
                Unlock();
            }
        }
    }
}
