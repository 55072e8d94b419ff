using System;
using System.Collections.Generic;
using Solsarel.Core.Factory;
using Solsarel.Core.Menus;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Builds the view model of a menu entry: a creator registered for the entry's type (or a
    /// base type of it) first, else the standard view model of a menu, group, content panel or
    /// command (a sub-command inside a drop-down menu, checkable when the command is). An entry of
    /// no known kind gets none (null).
    /// </summary>
    public class MenuEntryVmFactory : IFactory<MenuEntryVmBase, MenuVmFactoryArgs>
    {
        private readonly Dictionary<Type, Func<MenuVmFactoryArgs, MenuEntryVmBase>> creators_ =
            new Dictionary<Type, Func<MenuVmFactoryArgs, MenuEntryVmBase>>();

        public void Register(Type menuEntryType, Func<MenuVmFactoryArgs, MenuEntryVmBase> creator)
        {
            if (menuEntryType == null) { throw new ArgumentNullException(nameof(menuEntryType)); }
            creators_[menuEntryType] = creator ?? throw new ArgumentNullException(nameof(creator));
        }

        /// <summary>
        /// The view-model type built for a menu entry type without a registered creator; null
        /// when it is registered (the creator decides) or of no known kind.
        /// </summary>
        public Type GetRegisteredReturnType(Type type)
        {
            if (type == null) { return null; }
            for (var t = type; t != null; t = t.BaseType)
            {
                if (creators_.ContainsKey(t)) { return null; }
            }

            if (typeof(Menu).IsAssignableFrom(type)) { return typeof(MenuVm); }
            if (typeof(MenuGroup).IsAssignableFrom(type)) { return typeof(MenuGroupVm); }
            if (typeof(MenuContentEntry).IsAssignableFrom(type)) { return typeof(MenuContentVm); }
            if (typeof(IMenuCommand).IsAssignableFrom(type)) { return typeof(MenuCommandVm); }
            // Inside a drop-down menu a command gets MenuSubCommandVm or MenuCheckableSubCommandVm.
            return null;
        }

        public MenuEntryVmBase Create(MenuVmFactoryArgs args)
        {
            if (args?.MenuItem == null) { throw new ArgumentNullException(nameof(args)); }

            for (var type = args.MenuItem.GetType(); type != null; type = type.BaseType)
            {
                if (creators_.TryGetValue(type, out var creator))
                {
                    return creator(args);
                }
            }

            var factory = args.Factory ?? this;
            switch (args.MenuItem)
            {
                case Menu menu:
                    return new MenuVm(args.SchedulerProvider, args.Translator, menu, factory, args.PresentationContext);
                case MenuGroup group:
                    return new MenuGroupVm(args.SchedulerProvider, args.Translator, group, factory, null, args.PresentationContext, args.InMenu);
                case MenuContentEntry content:
                    return new MenuContentVm(args.SchedulerProvider, args.Translator, content);
                case IMenuCheckableCommand checkable when args.InMenu:
                    return new MenuCheckableSubCommandVm(args.SchedulerProvider, args.Translator, checkable);
                case IMenuCommand command when args.InMenu:
                    return new MenuSubCommandVm(args.SchedulerProvider, args.Translator, command);
                case IMenuCommand command:
                    return new MenuCommandVm(args.SchedulerProvider, args.Translator, command);
                default:
                    MenuDiagnostics.Log($"No menu view model for {args.MenuItem.GetType().FullName}");
                    return null;
            }
        }
    }
}
