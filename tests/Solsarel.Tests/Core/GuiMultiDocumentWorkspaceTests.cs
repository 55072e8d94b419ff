/*
 * Takes one plasma technology repository through its whole life as a document on a temporary
 * folder. It is created, saved after a cancelled save dialog and then a chosen one, closed, and
 * reopened after a cancelled open dialog and then a chosen one. It is then edited and closed with
 * unsaved changes. All handlers share one workspace, and the close handler holds the save handler,
 * so a Yes answer can save before the document closes. Dialog answers are queued before each
 * command and taken in order. Every scheduler runs inline, so each change is visible to the next
 * assertion.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using Newtonsoft.Json;
using Solsarel.Core;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Reactive;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using Xunit;

namespace Solsarel.Tests.Core
{
    /// <summary>
    /// New, open, save and close of plasma repositories on real files through the multi-document
    /// handlers, joined as the technology editor (005) joins them, with the dialogs answered by
    /// the test.
    /// </summary>
    public class GuiMultiDocumentWorkspaceTests : IDisposable
    {
        /// <summary>
        /// Hands out the immediate scheduler for every role, so whatever the workspace schedules
        /// runs on the calling thread before the command returns.
        /// </summary>
        private sealed class ImmediateSchedulers : ISchedulerProvider
        {
            public IScheduler Dispatcher => ImmediateScheduler.Instance;
            public IScheduler Immediate => ImmediateScheduler.Instance;
            public IScheduler Default => ImmediateScheduler.Instance;
        }

        /// <summary>
        /// Each dialog call dequeues the next queued answer, so the test must enqueue exactly the
        /// answers a command will ask for; an empty queue makes Dequeue throw
        /// InvalidOperationException and fails the test.
        /// </summary>
        private sealed class AnsweringDialogs : IDialogService
        {
            public readonly Queue<FileDialogResult> FileAnswers = new Queue<FileDialogResult>();
            public readonly Queue<DialogResult> MessageAnswers = new Queue<DialogResult>();
            /// <summary>
            /// Records the type of every file dialog shown, in order, so the test can check which
            /// dialogs the save path opened.
            /// </summary>
            public readonly List<FileDialogType> FileDialogsShown = new List<FileDialogType>();

            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor)
            {
                FileDialogsShown.Add(descriptor.DialogType);
                return FileAnswers.Dequeue();
            }

            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor) =>
                new DialogResultStandard(MessageAnswers.Dequeue());
        }

        /// <summary>
        /// A folder unique to each test instance, created by the constructor and removed
        /// recursively by Dispose.
        /// </summary>
        private readonly string dir_ = Path.Combine(Path.GetTempPath(), "solsarel-workspace-" + Guid.NewGuid().ToString("N"));

        public GuiMultiDocumentWorkspaceTests() => Directory.CreateDirectory(dir_);

        public void Dispose() => Directory.Delete(dir_, true);

        /// <summary>
        /// An Okay answer carrying the single chosen path, the shape the save and open handlers
        /// read.
        /// </summary>
        private static FileDialogResult Chosen(string path) => new FileDialogResult(DialogResult.Okay, new[] { path });

        /// <summary>
        /// A cancel answer carries no paths at all.
        /// </summary>
        private static FileDialogResult Cancelled() => new FileDialogResult(DialogResult.Cancel, null);

        [Fact]
        public void NewSaveCloseOpenAndCloseWithUnsavedChanges()
        {
            var serializer = new JsonObjectSerializer(new JsonSerializerSettings { Formatting = Formatting.Indented });
            var factory = new PlasmaTechRepositoryFactory(new DefaultUnitDetailProvider(), serializer);
            var dialogs = new AnsweringDialogs();
            var workspace = new MultiDocumentWorkspace<PlasmaTechRepository>(new ImmediateSchedulers());
            var newHandler = new MultiDocumentNewFileCommandHandler<PlasmaTechRepository>(workspace, factory);
            var openHandler = new MultiDocumentOpenFileCommandHandler<PlasmaTechRepository>(workspace, factory, dialogs);
            var saveHandler = new WorkspaceSaveFileHandler<PlasmaTechRepository>(workspace, dialogs, new PlasmaTechRepositorySerializer(serializer));
            var closeHandler = new MultiDocumentCloseFileCommandHandler<PlasmaTechRepository>(workspace, dialogs, saveHandler);
            // Built from the factory's first extension, so the title check below can rebuild the
            // same file name.
            var path = Path.Combine(dir_, "shop" + factory.FileExtensionDescriptor.Extensions[0]);

            newHandler.Execute(new NewFileCommand<PlasmaTechRepository>());
            var created = Assert.Single(workspace.Documents.Items);
            Assert.Same(created, workspace.ActiveDocument);
            Assert.Null(created.Path);

            // A document without a path asks for one; a cancelled dialog saves nothing.
            dialogs.FileAnswers.Enqueue(Cancelled());
            saveHandler.Execute(new SaveFileCommand<PlasmaTechRepository>());
            Assert.False(File.Exists(path));
            Assert.Null(created.Path);

            // The name is changed before saving so the reopened document has a value that can only
            // have come from the file.
            created.Description.Name = "Shop table";
            dialogs.FileAnswers.Enqueue(Chosen(path));
            saveHandler.Execute(new SaveFileCommand<PlasmaTechRepository>());
            Assert.True(File.Exists(path));
            Assert.Equal(path, created.Path);
            Assert.False(created.UnsavedChanges);
            Assert.Equal("shop" + factory.FileExtensionDescriptor.Extensions[0], workspace.Title);
            // Only the two save attempts asked for a file, the cancelled one and the chosen one.
            Assert.Equal(new[] { FileDialogType.SaveFileDialog, FileDialogType.SaveFileDialog }, dialogs.FileDialogsShown);

            // Saved, so it closes without a question.
            closeHandler.Execute(new CloseFileCommand<PlasmaTechRepository>(null));
            Assert.Empty(workspace.Documents.Items);
            Assert.Null(workspace.ActiveDocument);

            // A cancelled open dialog adds no document.
            dialogs.FileAnswers.Enqueue(Cancelled());
            openHandler.Execute(new OpenFileCommand<PlasmaTechRepository>());
            Assert.Empty(workspace.Documents.Items);

            dialogs.FileAnswers.Enqueue(Chosen(path));
            openHandler.Execute(new OpenFileCommand<PlasmaTechRepository>());
            var opened = Assert.Single(workspace.Documents.Items);
            Assert.Same(opened, workspace.ActiveDocument);
            Assert.Equal("Shop table", opened.Description.Name);
            Assert.False(workspace.ActiveDocumentUnsaved);

            // With unsaved changes closing asks first: Cancel keeps it, Yes saves it to its path.
            opened.Description.Name = "Renamed";
            // The flag is set directly, and ActiveDocumentUnsaved follows it on the active
            // document.
            opened.UnsavedChanges = true;
            Assert.True(workspace.ActiveDocumentUnsaved);
            // Answering Cancel to the unsaved-changes question leaves the document open.
            dialogs.MessageAnswers.Enqueue(DialogResult.Cancel);
            closeHandler.Execute(new CloseFileCommand<PlasmaTechRepository>(opened));
            Assert.Single(workspace.Documents.Items);

            // Yes saves to the path the document already has, so no file dialog is needed; one
            // would have thrown on the empty answer queue.
            dialogs.MessageAnswers.Enqueue(DialogResult.Yes);
            closeHandler.Execute(new CloseFileCommand<PlasmaTechRepository>(opened));
            Assert.Empty(workspace.Documents.Items);
            // The factory reads the file back from disk, which shows that closing saved the
            // rename.
            Assert.Equal("Renamed", factory.Create(path).Description.Name);
            Assert.Empty(dialogs.FileAnswers);
        }
    }
}
