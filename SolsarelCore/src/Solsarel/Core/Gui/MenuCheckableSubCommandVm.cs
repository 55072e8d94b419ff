using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The view model of a command with a check mark inside a drop-down menu; Checked reads and
    /// writes the command's.
    /// </summary>
    public class MenuCheckableSubCommandVm : MenuSubCommandVm
    {
        public MenuCheckableSubCommandVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IMenuCheckableCommand command)
            : base(schedulerProvider, translator, command)
        {
            CheckableCommand = command;
        }

        public IMenuCheckableCommand CheckableCommand { get; }

        public bool Checked
        {
            get => CheckableCommand.Checked;
            set => CheckableCommand.Checked = value;
        }
    }
}
