/*
 * Builds the view model of a drop-down menu from a Menu model. Each group of the menu becomes a
 * MenuGroupVm, made with the same factory and presentation context, and the resulting list follows
 * the menu's group changes. FrameTitle and ToolbarPanelState read straight through to the Menu,
 * while ShowMenu is state the view model keeps itself.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using ReactiveUI;
using Solsarel.Core.Factory;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The view model of a drop-down menu: its groups, whether the pop-up is shown, and the pop-up
    /// panel state kept by the menu.
    /// </summary>
    public class MenuVm : MenuEntryVmBase
    {
        private readonly ReadOnlyObservableCollection<MenuGroupVm> menuGroups_;
        private bool showMenu_;

        public MenuVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, Menu menu,
                      IFactory<MenuEntryVmBase, MenuVmFactoryArgs> factory,
                      MenuPresentationContext presentationContext = MenuPresentationContext.Default)
            : base(schedulerProvider, translator, menu)
        {
            if (factory == null) { throw new ArgumentNullException(nameof(factory)); }
            Menu = menu;

            // Group list changes move onto the dispatcher scheduler before Bind, so MenuGroups,
            // which the view binds to, is only changed there.
            menu.Groups.Connect()
                .Transform(group => new MenuGroupVm(schedulerProvider, translator, group, factory, null, presentationContext, true))
                .ObserveOn(schedulerProvider.Dispatcher)
                .Bind(out menuGroups_)
                .Subscribe();
        }

        public Menu Menu { get; }

        public ReadOnlyObservableCollection<MenuGroupVm> MenuGroups => menuGroups_;

        public bool FrameTitle => Menu.FrameTitle;

        public ToolbarMenuPanelStateVm ToolbarPanelState => Menu.ToolbarPanelState;

        public bool ShowMenu
        {
            get => showMenu_;
            set => this.RaiseAndSetIfChanged(ref showMenu_, value);
        }
    }
}
