using Solsarel.Core.Command;
using Solsarel.Core.Menus;

namespace Solsarel.Core.Files
{
    /// <summary>
    /// Menu command that asks for documents of type T to be opened.
    /// </summary>
    public class OpenFileMenuEntry<T> : MenuCommandBase<OpenFileCommand<T>>
    {
        public OpenFileMenuEntry(ICommandHandler<OpenFileCommand<T>> commandHandler)
            : base(commandHandler)
        {
            IconKey = "FolderOpen";
        }

        public override void Execute()
        {
            CommandHandler.Execute(new OpenFileCommand<T>());
        }
    }
}
