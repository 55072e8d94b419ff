using Solsarel.Core.Factory;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// What the menu view-model factory needs to build the view model of one menu entry.
    /// </summary>
    public class MenuVmFactoryArgs
    {
        public MenuVmFactoryArgs(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IMenuEntry menuItem,
                                 IFactory<MenuEntryVmBase, MenuVmFactoryArgs> factory,
                                 MenuPresentationContext presentationContext = MenuPresentationContext.Default,
                                 bool inMenu = false)
        {
            InMenu = inMenu;
            SchedulerProvider = schedulerProvider;
            Translator = translator;
            MenuItem = menuItem;
            Factory = factory;
            PresentationContext = presentationContext;
        }

        public ISchedulerProvider SchedulerProvider { get; }

        public ITranslationProvider Translator { get; }

        public IMenuEntry MenuItem { get; }

        /// <summary>
        /// The factory itself, for the view models of the entries inside menus and groups.
        /// </summary>
        public IFactory<MenuEntryVmBase, MenuVmFactoryArgs> Factory { get; }

        public MenuPresentationContext PresentationContext { get; }

        /// <summary>
        /// The entry is inside a drop-down menu rather than on the toolbar or main menu bar.
        /// </summary>
        public bool InMenu { get; }
    }
}
