/*
 * Adds a check mark to a handler-backed menu command; Checked starts false and raises
 * PropertyChanged only when set to a different value, while Enabled still follows the handler.
 */
using ReactiveUI;
using Solsarel.Core.Command;

namespace Solsarel.Core.Menus
{
    /// <summary>
    /// A <see cref="MenuCommandBase{T}"/> with a check mark.
    /// </summary>
    public abstract class MenuCheckableCommandBase<T> : MenuCommandBase<T>, IMenuCheckableCommand
    {
        private bool checked_;

        protected MenuCheckableCommandBase(ICommandHandler<T> commandHandler)
            : base(commandHandler)
        {
        }

        public bool Checked
        {
            get => checked_;
            set => this.RaiseAndSetIfChanged(ref checked_, value);
        }
    }
}
