/*
 * Mirrors the group's GroupEntries into MenuItems using DynamicData. Each entry is turned into a
 * view model by the factory, null results are dropped, and changes are applied on the dispatcher.
 * Every child receives the same factory, presentation context and inMenu flag, so nested groups
 * are built the same way.
 */
using System;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core.Factory;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The view model of a menu group: one view model per entry of the group, built by the menu
    /// view-model factory and kept in step as entries come and go.
    /// </summary>
    public class MenuGroupVm : MenuEntryVmBase
    {
        /// <summary>
        /// Filled by Bind in the constructor, and changed only on the dispatcher because of the
        /// ObserveOn before it.
        /// </summary>
        private readonly ReadOnlyObservableCollection<MenuEntryVmBase> menuItems_;

        /// <summary>
        /// The public constructor always passes inMenu false; MenuEntryVmFactory uses the internal
        /// one to pass on args.InMenu.
        /// </summary>
        public MenuGroupVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MenuGroup group,
                           IFactory<MenuEntryVmBase, MenuVmFactoryArgs> factory, string viewContract = null,
                           MenuPresentationContext presentationContext = MenuPresentationContext.Default)
            : this(schedulerProvider, translator, group, factory, viewContract, presentationContext, false)
        {
        }

        internal MenuGroupVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MenuGroup group,
                             IFactory<MenuEntryVmBase, MenuVmFactoryArgs> factory, string viewContract,
                             MenuPresentationContext presentationContext, bool inMenu)
            : base(schedulerProvider, translator, group)
        {
            // Checked before the subscription below is built, because every entry needs the
            // factory.
            if (factory == null) { throw new ArgumentNullException(nameof(factory)); }
            Group = group;
            ViewContract = viewContract;
            PresentationContext = presentationContext;

            // Transform creates a view model once for each entry that arrives. Filter comes after
            // it, so entries the factory returns null for never reach MenuItems. Subscribe starts
            // the pipeline, which then keeps MenuItems in step.
            group.GroupEntries.Connect()
                .Transform(entry => factory.Create(new MenuVmFactoryArgs(schedulerProvider, translator, entry, factory, presentationContext, inMenu)))
                .Filter(vm => vm != null)
                .ObserveOn(schedulerProvider.Dispatcher)
                .Bind(out menuItems_)
                .Subscribe();
        }

        public MenuGroup Group { get; }

        public string ViewContract { get; }

        public MenuPresentationContext PresentationContext { get; }

        public ReadOnlyObservableCollection<MenuEntryVmBase> MenuItems => menuItems_;
    }
}
