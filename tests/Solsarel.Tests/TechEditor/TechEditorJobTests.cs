/*
 * Drives the technology editor's file jobs through menu commands and workspace view-models, the
 * same objects a user reaches, with no window. Each test gets a fresh temp folder, deleted in
 * Dispose, and an AnsweringDialogs whose queues must be filled before a command asks; an
 * unprepared file or message dialog throws on Dequeue and fails the test. Paths and answers
 * therefore have to be enqueued in the exact order the commands ask for them. The workspace
 * view-model is activated in the constructor so its documents and active document track the
 * workspace from the start.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Solsarel.Core;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Editing;
using Solsarel.Tests.TechPlasma;
using TechEditor.Startup;
using Xunit;

namespace Solsarel.Tests.TechEditor
{
    /// <summary>
    /// The technology editor's jobs through the view-models and handlers that 005's
    /// Bootstrapper.Start creates, composed as it composes them; its WPF dialog and clipboard
    /// services are replaced by ones the test answers, its views and window are left out.
    /// </summary>
    public class TechEditorJobTests : IDisposable
    {
        /// <summary>
        /// ChosenPaths feeds file dialogs and Answers feeds message dialogs in first-in order;
        /// Questions keeps every message shown so tests can count prompts.
        /// </summary>
        private sealed class AnsweringDialogs : IDialogService
        {
            public readonly Queue<string> ChosenPaths = new Queue<string>();
            public readonly Queue<DialogResult> Answers = new Queue<DialogResult>();
            public readonly List<string> Questions = new List<string>();

            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor) =>
                new FileDialogResult(DialogResult.Okay, new[] { ChosenPaths.Dequeue() });

            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor)
            {
                Questions.Add(descriptor.Message);
                return new DialogResultStandard(Answers.Dequeue());
            }
        }

        private readonly string dir_ = TechPlasmaFixture.NewTempDir();
        private readonly AnsweringDialogs dialogs_ = new AnsweringDialogs();
        private readonly MainWindowVm main_;

        public TechEditorJobTests()
        {
            var serializer = new JsonObjectSerializer(new JsonSerializerSettings()
            {
                DefaultValueHandling = DefaultValueHandling.Include,
                Formatting = Formatting.Indented
            });
            var translator = new NoTranslationTranslator(new CultureInfo("en-us"));
            var schedulerProvider = new TestSchedulers();
            var unitDetailProvider = new DefaultUnitDetailProvider();
            var factory = new PlasmaTechRepositoryFactory(unitDetailProvider, serializer);
            var techWorkspace = new MultiDocumentWorkspace<PlasmaTechRepository>(schedulerProvider);
            var newHandler = new MultiDocumentNewFileCommandHandler<PlasmaTechRepository>(techWorkspace, factory);
            var openHandler = new MultiDocumentOpenFileCommandHandler<PlasmaTechRepository>(techWorkspace, factory, dialogs_);
            var saveHandler = new WorkspaceSaveFileHandler<PlasmaTechRepository>(techWorkspace, dialogs_, new PlasmaTechRepositorySerializer(serializer));
            var closeHandler = new MultiDocumentCloseFileCommandHandler<PlasmaTechRepository>(techWorkspace, dialogs_, saveHandler);
            var editingVmFactory = new PlasmaTechEditingVmFactory();
            // Generic types are registered from the assembly holding the repository description
            // before any workspace view-model asks the factory for editors.
            editingVmFactory.RegisterGenericTypes(Assembly.GetAssembly(typeof(PlasmaTechRepositoryDescription)));
            var workspaceVm = new MultiPlasmaTechEditorWorkspaceVm(
                new PlasmaTechEditingVmCommonServices(schedulerProvider, translator, new TestClipboard(), unitDetailProvider, editingVmFactory),
                techWorkspace, closeHandler);

            // The File submenu holds the New, Open and Save entries that FileMenu looks up by
            // title; a second Save entry sits directly in the main group as the toolbar button.
            var fileMenu = new Menu() { Tooltip = "File", Title = "File", IconKey = "File", Enabled = true };
            var fileMenuGroup = new MenuGroup("fileMain");
            fileMenu.AddMenuGroup(fileMenuGroup);
            fileMenuGroup.AddMenuItem(new NewFileMenuEntry<PlasmaTechRepository>(newHandler) { Title = "New Plasma Repository" });
            fileMenuGroup.AddMenuItem(new OpenFileMenuEntry<PlasmaTechRepository>(openHandler) { Title = "Open Plasma Repository" });
            fileMenuGroup.AddMenuItem(new SaveFileMenuEntry<PlasmaTechRepository>(saveHandler, techWorkspace) { Title = "Save Plasma Repository" });
            var mainMenuGroup = new MenuGroup("Main");
            mainMenuGroup.AddMenuItem(fileMenu);
            mainMenuGroup.AddMenuItem(new SaveFileMenuEntry<PlasmaTechRepository>(saveHandler, techWorkspace) { Tooltip = "Save" });

            main_ = new MainWindowVm(schedulerProvider, translator, workspaceVm,
                new MenuGroupVm(schedulerProvider, translator, mainMenuGroup, new MenuEntryVmFactory()));
            // The workspace view activates its view-model when the window shows.
            main_.WorkspaceVm.Activator.Activate();
        }

        public void Dispose() => Directory.Delete(dir_, true);

        /// <summary>
        /// Walks the main menu to its single submenu and single group, finds the command with the
        /// given title and runs it; Single throws if a title is missing or duplicated.
        /// </summary>
        private async Task FileMenu(string title) =>
            await main_.MainMenuVm.MenuItems.OfType<MenuVm>().Single().MenuGroups.Single()
                .MenuItems.OfType<MenuCommandVm>().Single(x => x.Title == title).Execute.Execute();

        /// <summary>
        /// Gas names of a document, sorted so assertions do not depend on the order entries were
        /// added.
        /// </summary>
        private static string[] GasNames(PlasmaTechRepositoryVm vm) =>
            vm.GasesVm.EditableVms.Select(x => ((GasVm)x).NameVm).OrderBy(x => x).ToArray();

        [Fact]
        public async Task NewRepositoryEditedSavedAndOpenedAgain()
        {
            var path = Path.Combine(dir_, "shop.jdptr");
            await FileMenu("New Plasma Repository");
            var created = Assert.Single(main_.WorkspaceVm.Documents);
            created.DescriptionVm.NameVm.Value = "Shop table";
            // Two gases are added; the first is renamed Oxygen, leaving the second with its
            // generated name New Gas (1).
            var gases = (UniqueEntityEntryVm<Gas>)created.GasesVm;
            await gases.AddNew.Execute();
            await gases.AddNew.Execute();
            ((GasVm)gases.EditableVms[0]).NameVm = "Oxygen";

            // The toolbar's save entry asks where a new repository goes.
            dialogs_.ChosenPaths.Enqueue(path);
            // The only command-level item in the main group is the toolbar Save, and the queued
            // path answers its save-as dialog.
            await main_.MainMenuVm.MenuItems.OfType<MenuCommandVm>().Single().Execute.Execute();
            Assert.True(File.Exists(path));

            // Saved, so it closes without a question.
            await main_.WorkspaceVm.CloseCommand.Execute();
            // Closing the saved document shows no message dialog, so Answers can stay empty.
            Assert.Empty(main_.WorkspaceVm.Documents);
            Assert.Empty(dialogs_.Questions);

            dialogs_.ChosenPaths.Enqueue(path);
            // Reopening the file restores the description name as the tab title, along with both
            // gas names.
            await FileMenu("Open Plasma Repository");
            var opened = Assert.Single(main_.WorkspaceVm.Documents);
            Assert.Equal("Shop table", opened.Title);
            Assert.Equal(new[] { "New Gas (1)", "Oxygen" }, GasNames(opened));
        }

        [Fact]
        public async Task EntryCopiedToAnotherTabAndClosingWithUnsavedChangesAsks()
        {
            await FileMenu("New Plasma Repository");
            await FileMenu("New Plasma Repository");
            var (first, second) = (main_.WorkspaceVm.Documents[0], main_.WorkspaceVm.Documents[1]);
            // The new repository's tab is the one shown.
            Assert.Same(second, main_.WorkspaceVm.ActiveDocumentVm);
            // Argon is added to the first document, selected and copied; pasting into the second
            // adds it there.
            var gases = (UniqueEntityEntryVm<Gas>)first.GasesVm;
            await gases.AddNew.Execute();
            ((GasVm)gases.EditableVms[0]).NameVm = "Argon";
            gases.SelectedVms = gases.EditableVms.ToList();
            await gases.CopySelected.Execute();

            await ((UniqueEntityEntryVm<Gas>)second.GasesVm).Paste.Execute();
            Assert.Equal(new[] { "Argon" }, GasNames(second));

            // Cancel keeps the changed repository open, No closes it unsaved.
            dialogs_.Answers.Enqueue(DialogResult.Cancel);
            dialogs_.Answers.Enqueue(DialogResult.No);
            // Close acts on the active, pasted-into document: the first answer, Cancel, keeps both
            // open, and the second, No, closes it without saving.
            await main_.WorkspaceVm.CloseCommand.Execute();
            Assert.Equal(2, main_.WorkspaceVm.Documents.Count);
            await main_.WorkspaceVm.CloseCommand.Execute();
            // The first document stays open and becomes active; two questions were asked and
            // nothing was written to the temp folder.
            Assert.Same(first, Assert.Single(main_.WorkspaceVm.Documents));
            Assert.Same(first, main_.WorkspaceVm.ActiveDocumentVm);
            Assert.Equal(2, dialogs_.Questions.Count);
            Assert.Empty(Directory.GetFiles(dir_));
        }
    }
}
