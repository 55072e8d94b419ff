using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The view model of a command inside a drop-down menu.
    /// </summary>
    public class MenuSubCommandVm : MenuCommandVm
    {
        public MenuSubCommandVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IMenuCommand command)
            : base(schedulerProvider, translator, command)
        {
        }
    }
}
