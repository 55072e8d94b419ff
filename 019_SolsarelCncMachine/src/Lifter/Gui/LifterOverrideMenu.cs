/*
 * Builds the "Lifter" menu with one group that holds a checkable override entry for each lifter,
 * headed by an "All" entry that acts on the same entries. The menu's Enabled follows the command
 * handler's Enabled for as long as the menu is not disposed.
 */
using System;
using Solsarel.Core.Command;
using Solsarel.Core.Menus;

using ReactiveUI;
using System.Reactive.Disposables;

namespace Solsarel.Cnc.Machine.Lifter.Gui
{

    public class LifterOverrideMenu :
        Solsarel.Core.Menus.Menu,
        IDisposable
    {
        public LifterOverrideMenu(
            System.Collections.Generic.IEnumerable<LifterConfig> lifters,
            Solsarel.Core.Command.ICommandHandler<MachineLifterSettingCommand> commandHandler)
            : base()
        {
            lifters_ = lifters ?? throw new ArgumentNullException(nameof(lifters));
            commandHandler_ = commandHandler ?? throw new ArgumentNullException(nameof(commandHandler));

            Title = "Lifter";
            IconKey = "ArrowUpDownBold";
            Tooltip = "Lifter Override Controls";

            var menuGroup = new MenuGroup("Lifters");

            var childMenus = new System.Collections.Generic.List<LifterOverrideMenuEntry>();
            // The lifters sequence is enumerated once here, so later changes to it do not add or
            // remove entries.
            foreach (var lift in lifters_)
            {
                var newMenu = new LifterOverrideMenuEntry(commandHandler_, lift);
                childMenus.Add(newMenu);
                menuGroup.AddMenuItem(newMenu);
            }

            // Inserted at position 0 after the loop, so it sits above the lifter entries and
            // receives the complete list.
            menuGroup.InsertMenuItem(0, new AllLifterOverrideMenuEntry(commandHandler_, childMenus));
            AddMenuGroup(menuGroup);

            // cleanup_ is declared below but set by its field initializer, which runs before this
            // constructor body, so DisposeWith has a live container.
            this.WhenAnyValue(x => x.commandHandler_.Enabled)
                .Subscribe((en) =>
                {
                    Enabled = en;
                })
                .DisposeWith(cleanup_);
        }

        #region IDisposable Support

        private bool disposed_;
        private readonly CompositeDisposable cleanup_ = new CompositeDisposable();
        private readonly ICommandHandler<MachineLifterSettingCommand> commandHandler_;
        private readonly System.Collections.Generic.IEnumerable<LifterConfig> lifters_;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed_ flag makes repeated calls a no-op; the subscription is the only thing
        /// released.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposed_)
            {
                return;
            }

            if (disposing)
            {
                cleanup_.Dispose();
            }

            disposed_ = true;
        }

        #endregion
    }
}
