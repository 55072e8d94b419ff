/*
 * Turns an open request into workspace documents. The factory's extension descriptor shapes the
 * dialog. Each chosen path may be redirected into the working directory. The path is then either
 * matched to an already open document or built by the factory, marked saved and added. Because the
 * workspace's Add also activates, the last file handled in one run ends up active.
 */
using System;
using System.IO;
using System.Reactive.Linq;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;

namespace Solsarel.Core.Files.MultiDocument
{
    /// <summary>
    /// Lets the user choose files in an open dialog and opens each into the workspace (a file
    /// already open is only made active). A cancelled dialog opens nothing. With a working
    /// directory in the command, each file is first copied there and the copy is opened.
    /// </summary>
    public class MultiDocumentOpenFileCommandHandler<T> : ICommandHandler<OpenFileCommand<T>> where T : class, IFileSerializableObject
    {
        private readonly MultiDocumentWorkspace<T> workspace_;
        private readonly IFileSerializableObjectFactory<T> repoFactory_;
        private readonly IDialogService dialogService_;

        public MultiDocumentOpenFileCommandHandler(MultiDocumentWorkspace<T> workspace, IFileSerializableObjectFactory<T> repoFactory,
                                                   IDialogService dialogService)
        {
            workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
            repoFactory_ = repoFactory ?? throw new ArgumentNullException(nameof(repoFactory));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
        }

        public bool Enabled => true;

        public IObservable<bool> EnabledObs => Observable.Return(true);

        public void Execute(OpenFileCommand<T> command)
        {
            var descriptor = repoFactory_.FileExtensionDescriptor;
            var result = dialogService_.ShowFileDialog(new DialogDescriptorFiles(
                "Open " + descriptor?.FileTypeDescription, descriptor, FileDialogType.OpenFileDialog, command?.DefaultDirectory));

            // A null result is treated like Cancel. Any other result goes on to its paths.
            if (result == null || result.Result == DialogResult.Cancel) { return; }

            foreach (var chosen in result.Paths)
            {
                // Blank entries are skipped, so the remaining paths are still opened.
                if (string.IsNullOrWhiteSpace(chosen)) { continue; }

                var path = chosen;
                if (!string.IsNullOrWhiteSpace(command?.WorkingDirectory))
                {
                    Directory.CreateDirectory(command.WorkingDirectory);
                    // Only the file name is kept. For example, C:\a\x.cfg with working directory
                    // D:\w becomes D:\w\x.cfg.
                    path = Path.Combine(command.WorkingDirectory, Path.GetFileName(chosen));
                    // When the chosen file already lies in the working directory, the copy is
                    // skipped so a file is never copied onto itself. Case is ignored, as in the
                    // workspace's FindByPath.
                    if (!string.Equals(Path.GetFullPath(path), Path.GetFullPath(chosen), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(chosen, path, true);
                    }
                }

                // The lookup uses the redirected path. A file opened earlier through the same
                // working directory is found even though the user picked the original again.
                var open = workspace_.FindByPath(path);
                if (open != null)
                {
                    workspace_.ActiveDocument = open;
                    continue;
                }

                var document = repoFactory_.Create(path);
                if (document == null) { continue; }
                // The path is set by the handler rather than left to the factory, so the next
                // FindByPath matches this document.
                document.Path = path;
                // A freshly loaded file starts with no unsaved changes, whatever the factory left
                // in the flag.
                UnsavedChangesFlag.Clear(document);
                workspace_.Add(document);
            }
        }
    }
}
