/*
 * Toolbar item view model that exposes one caller-supplied command for a view to bind, plus an
 * activator for activation-scoped subscriptions.
 */
using JetBrains.Annotations;
using Solsarel.Cnc.Gui.Infrastructure.Toolbar;
using ReactiveUI;
using System;
using System.Reactive;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    [UsedImplicitly]
    public class AutoControlToolbarItemVm : ToolbarItemVm, IActivatableViewModel
    {
        public ViewModelActivator Activator { get; } = new ViewModelActivator();

        public ReactiveCommand<Unit, Unit> Command { get; }

        public AutoControlToolbarItemVm(ReactiveCommand<Unit, Unit> command)
        {
            // The command is stored as given, with no null check.
            this.Command = command;
        }
    }
}
