using System;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;

namespace Solsarel.Core.Files.MultiDocument
{
    /// <summary>
    /// Closes a document (the active one when the command names none). A document with unsaved
    /// changes asks first: Yes saves it through the save handler (and stays open if it is still
    /// unsaved, e.g. the save dialog was cancelled), No closes without saving, Cancel keeps it
    /// open. Enabled while the workspace has an active document.
    /// </summary>
    public class MultiDocumentCloseFileCommandHandler<T> : ICommandHandler<CloseFileCommand<T>> where T : class, IFileSerializableObject
    {
        private readonly MultiDocumentWorkspace<T> workspace_;
        private readonly IDialogService dialogService_;
        private readonly ICommandHandler<SaveFileCommand<T>> saveFileHandler_;

        public MultiDocumentCloseFileCommandHandler(MultiDocumentWorkspace<T> workspace, IDialogService dialogService,
                                                    ICommandHandler<SaveFileCommand<T>> saveFileHandler)
        {
            workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            saveFileHandler_ = saveFileHandler ?? throw new ArgumentNullException(nameof(saveFileHandler));
            EnabledObs = workspace_.WhenAnyValue(x => x.ActiveDocument).Select(x => x != null);
        }

        public bool Enabled => workspace_.ActiveDocument != null;

        public IObservable<bool> EnabledObs { get; }

        public void Execute(CloseFileCommand<T> command)
        {
            var document = command?.Document ?? workspace_.ActiveDocument;
            if (document == null) { return; }

            if (UnsavedChangesFlag.Get(document))
            {
                var name = string.IsNullOrWhiteSpace(document.Path) ? "the new document" : System.IO.Path.GetFileName(document.Path);
                var answer = dialogService_.ShowMessageDialog(new DialogDescriptor
                {
                    Title = "Unsaved Changes",
                    Message = "Save changes to " + name + " before closing?",
                    IconKey = "Alert",
                    YesVisible = true,
                    NoVisible = true,
                    CancelVisible = true,
                });

                var result = answer?.Result ?? DialogResult.Cancel;
                if (result == DialogResult.Cancel) { return; }
                if (result == DialogResult.Yes)
                {
                    saveFileHandler_.Execute(new SaveFileCommand<T>(document));
                    if (UnsavedChangesFlag.Get(document)) { return; }
                }
            }

            workspace_.Remove(document);
        }
    }
}
