using System;
using System.Reactive.Linq;
using ReactiveUI;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Workspace;

namespace Solsarel.Core.Files.MultiDocument
{
    /// <summary>
    /// Saves a document (the active one when the command names none) with the file serializer to
    /// its path; a document without a path, or a Save As, asks for one in a save dialog, and a
    /// cancelled dialog saves nothing. After saving the document has no unsaved changes. Enabled
    /// while the workspace has an active document.
    /// </summary>
    public class WorkspaceSaveFileHandler<T> : ICommandHandler<SaveFileCommand<T>> where T : class, IFileSerializableObject
    {
        private readonly IWorkspace<T> workspace_;
        private readonly IDialogService dialogService_;
        private readonly FileSerializer fileSerializer_;

        public WorkspaceSaveFileHandler(IWorkspace<T> workspace, IDialogService dialogService, FileSerializer fileSerializer)
        {
            workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            fileSerializer_ = fileSerializer ?? throw new ArgumentNullException(nameof(fileSerializer));
            EnabledObs = workspace_.WhenAnyValue(x => x.ActiveDocument).Select(x => x != null);
        }

        public bool Enabled => workspace_.ActiveDocument != null;

        public IObservable<bool> EnabledObs { get; }

        public void Execute(SaveFileCommand<T> command)
        {
            var document = command?.Document ?? workspace_.ActiveDocument;
            if (document == null) { return; }

            var path = document.Path;
            if (command?.SaveAs == true || string.IsNullOrWhiteSpace(path))
            {
                var descriptor = fileSerializer_.FileExtensionDescriptor;
                var result = dialogService_.ShowFileDialog(new DialogDescriptorFiles(
                    "Save " + descriptor?.FileTypeDescription, descriptor, FileDialogType.SaveFileDialog,
                    string.IsNullOrWhiteSpace(path) ? null : System.IO.Path.GetDirectoryName(path)));

                if (result == null || result.Result == DialogResult.Cancel || result.Paths.Count == 0) { return; }
                path = result.Paths[0];
            }

            fileSerializer_.Serialize(document, path);
            document.Path = path;
            UnsavedChangesFlag.Clear(document);
            (workspace_ as MultiDocumentWorkspace<T>)?.RefreshTitle();
        }
    }
}
