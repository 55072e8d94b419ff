/*
 * Execute gets the path from the command or from an open-file dialog and starts OpenAsync without
 * awaiting it. OpenAsync performs the read, conversion, write-back and load inside one named
 * background task, then raises the post-load command for the active document. Any exception,
 * including one raised in the task, is shown as an error dialog.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Tasks;

namespace Solsarel.Cnc.Machine.Automatic
{
    /// <summary>
    /// Opens an NC program into the machine workspace: asks for the file when the command names
    /// none, converts it for this machine (unless the command skips that) and writes the converted
    /// lines back, loads it as a background task, then runs the post-load handlers.
    /// </summary>
    public class NgcOpenFileCommandHandler : ICommandHandler<NgcOpenFileCommand>
    {
        private readonly BackgroundTaskManager taskManager_;
        private readonly MachineNcProgramWorkspace workspace_;
        private readonly IDialogService dialogService_;
        private readonly FileExtensionDescriptor extensions_;
        private readonly INcPreConverter preConverter_;
        private readonly ICommandHandler<DoPostNgcLoadedCommand> postLoadedHandler_;

        public NgcOpenFileCommandHandler(
            BackgroundTaskManager taskManager,
            MachineNcProgramWorkspace workspace,
            IDialogService dialogService,
            FileExtensionDescriptor extensions,
            INcPreConverter preConverter,
            ICommandHandler<DoPostNgcLoadedCommand> postLoadedHandler)
        {
            taskManager_ = taskManager ?? throw new ArgumentNullException(nameof(taskManager));
            workspace_ = workspace ?? throw new ArgumentNullException(nameof(workspace));
            dialogService_ = dialogService ?? throw new ArgumentNullException(nameof(dialogService));
            // Extensions and the post-load handler may be null: extensions are passed to the
            // dialog as given, and the post-load call is skipped when its handler is null.
            extensions_ = extensions;
            preConverter_ = preConverter ?? throw new ArgumentNullException(nameof(preConverter));
            postLoadedHandler_ = postLoadedHandler;
        }

        /// <summary>
        /// Enablement follows the workspace, so opening is unavailable whenever the workspace is
        /// disabled.
        /// </summary>
        public bool Enabled => workspace_.Enabled;

        public IObservable<bool> EnabledObs => workspace_.EnabledObs;

        public void Execute(NgcOpenFileCommand command)
        {
            if (command == null)
            {
                return;
            }

            var path = command.FilePath;
            if (string.IsNullOrWhiteSpace(path))
            {
                var result = dialogService_.ShowFileDialog(new DialogDescriptorFiles(
                    "Open NC Program", extensions_, FileDialogType.OpenFileDialog, command.InitialDirectory));
                // A null result, a cancel or an empty selection ends quietly; when several paths
                // come back, only the first is opened.
                if (result == null || result.Result == DialogResult.Cancel || result.Paths.Count == 0)
                {
                    return;
                }

                path = result.Paths[0];
            }

            // Discarding the task lets Execute return at once, and OpenAsync catches its own
            // errors.
            _ = OpenAsync(path, command.SkipConversion);
        }

        private async Task OpenAsync(string path, bool skipConversion)
        {
            try
            {
                await taskManager_.Run("Open " + Path.GetFileName(path), (cancellationToken, progress) =>
                {
                    // Converted contents overwrite the source file before the load, so the file on
                    // disk matches what is loaded.
                    var converted = preConverter_.CheckAndConvertFile(File.ReadAllLines(path), skipConversion, cancellationToken, progress);
                    if (converted.FileContentsConverted && converted.ConvertedContents != null)
                    {
                        File.WriteAllLines(path, converted.ConvertedContents);
                    }

                    workspace_.OpenProgram(path, converted.PostMetaData, cancellationToken, progress);
                });

                // Checked after the task ends, so no post-load command is raised when the load
                // left no active document.
                if (workspace_.ActiveDocument != null)
                {
                    postLoadedHandler_?.Execute(new DoPostNgcLoadedCommand(workspace_.ActiveDocument));
                }
            }
            catch (Exception ex)
            {
                // Only the file name and the exception message go into the error dialog.
                dialogService_.ShowMessageDialog(new DialogDescriptorOkMessageBox(
                    "Error", "Unable to open the program " + Path.GetFileName(path), ex.Message, "Error"));
            }
        }
    }
}
