/*
 * Wraps an IMenuCommand in a ReactiveCommand whose can-execute follows the command's enabled
 * state, delivered on the dispatcher.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Menus;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// The view model of a menu command: Execute runs the command while it is enabled.
    /// </summary>
    public class MenuCommandVm : MenuEntryVmBase
    {
        public MenuCommandVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, IMenuCommand command)
            : base(schedulerProvider, translator, command)
        {
            Command = command;
            // Without EnabledObs the enabled state stays fixed at its value during construction;
            // StartWith gives the command a state before the stream's own first value arrives.
            var canExecute = (command.EnabledObs ?? Observable.Return(command.Enabled))
                .StartWith(command.Enabled)
                .ObserveOn(schedulerProvider.Dispatcher);
            Execute = ReactiveCommand.Create(() => Command.Execute(), canExecute);
        }

        public IMenuCommand Command { get; }

        public ReactiveCommand<Unit, Unit> Execute { get; }
    }
}
