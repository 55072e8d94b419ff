/*
 * Wraps one MDI command for the history list: Command stays fixed, while CommandText is a
 * separate, change-notifying string that starts as the command's line.
 */
using System;
using ReactiveUI;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Cnc.Machine.Mdi.Gui
{
    /// <summary>
    /// One MDI command of the history, shown by its command line.
    /// </summary>
    public class MdiCommandVm : VmBase
    {
        private string commandText_;

        public MachineMdiCommand Command { get; }

        public string CommandText
        {
            get => commandText_;
            set => this.RaiseAndSetIfChanged(ref commandText_, value);
        }

        public MdiCommandVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator, MachineMdiCommand command)
            : base(schedulerProvider, translator)
        {
            Command = command ?? throw new ArgumentNullException(nameof(command));
            // Set through the field rather than the property, so no change notification is raised
            // during construction, and later edits to CommandText leave Command untouched.
            commandText_ = command.MdiCommandLine;
        }
    }
}
