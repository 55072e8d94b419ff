using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using System;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Machine
{
    /// <summary>
    /// A command which instructs any command handlers to display a very simple machine error message.
    /// </summary>
    public class MachineErrorMessageCommand
    {
        /// <summary>
        /// Gets the error message title.
        /// </summary>
        public string Title { get; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string ErrorMessage { get; }

        /// <summary>
        /// Gets details about the error.
        /// </summary>
        public string ErrorDetails { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MachineErrorMessageCommand"/>
        /// class with the given error message.
        /// </summary>
        /// <param name="title">The error title.</param>
        /// <param name="errorMessage">The error message.</param>
        /// <param name="errorDetails">The error details.</param>
        public MachineErrorMessageCommand(
            string title,
            string errorMessage,
            string errorDetails = null)
        {
            // Nothing is checked here: a null or empty title is replaced by "Error" when the
            // handler shows it, and details default to null.
            Title = title;
            ErrorMessage = errorMessage;
            ErrorDetails = errorDetails;
        }
    }

    /// <summary>
    /// A command handler that will produce a <see cref="DialogDescriptorOkMessageBox"/> as it's response
    /// to a <see cref="MachineErrorMessageCommand"/>.
    /// </summary>
    public class MachineErrorMessageDialogHandler : ICommandHandler<MachineErrorMessageCommand>
    {
        /// <summary>
        /// A object that displays dialog box messages.
        /// </summary>
        private readonly IDialogService dialogService_;

        /// <summary>
        /// Gets an observable that pushes true whenever executing this
        /// handler is possible and false when it's not.
        /// </summary>
        public IObservable<bool> EnabledObs => Observable.Return(true);

        /// <summary>
        /// Gets a value indicating whether executing this command
        /// is currently possible or not.
        /// </summary>
        public bool Enabled => true;

        /// <summary>
        /// Initializes a new instance of the <see cref="MachineErrorMessageDialogHandler"/>
        /// class with the given dialog service.
        /// </summary>
        /// <param name="dialogService">The dialog service.</param>
        public MachineErrorMessageDialogHandler(IDialogService dialogService)
        {
            // A missing dialog service fails at construction rather than at the first Execute.
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        /// <summary>
        /// Executes the given command - produces a <see cref="DialogDescriptorOkMessageBox"/>
        /// with the error message in the command.
        /// </summary>
        /// <param name="command">The command to process.</param>
        public void Execute(MachineErrorMessageCommand command)
        {
            // Only a null command is rejected. Null or empty message text is passed on to the
            // dialog unchanged.
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            // A null or empty Title falls back to "Error", so the box always has a caption.
            // ErrorDetails may still be null when the caller omitted it.
            dialogService_.ShowMessageDialog(
                new DialogDescriptorOkMessageBox(string.IsNullOrEmpty(command.Title) ? "Error" : command.Title,
                command.ErrorMessage, command.ErrorDetails, "Error"));
        }
    }
}
