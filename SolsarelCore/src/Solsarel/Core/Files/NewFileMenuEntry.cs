using Solsarel.Core.Command;
using Solsarel.Core.Menus;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// Menu command that asks for a new document of type T.
    /// </summary>
    public class NewFileMenuEntry<T> : MenuCommandBase<NewFileCommand<T>>
    {
        public NewFileMenuEntry(ICommandHandler<NewFileCommand<T>> commandHandler)
            : base(commandHandler)
        {
            IconKey = "FilePlus";
        }

        public override void Execute()
        {
            CommandHandler.Execute(new NewFileCommand<T>());
        }
    }
}
