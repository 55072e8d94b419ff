/*
 * Drives the editing and selection view models against the fixture repository. The editor test
 * wires a factory, common services and a MultiDocumentWorkspace whose close command RemoveOnClose
 * handles. It then adds, copies, pastes and deletes gases through commands, checking the
 * repository and UnsavedChanges. The selection test opens CutSettingOverrideVm on a
 * PlasmaTechSelectionController, applies a voltage override and checks the resulting setting in
 * millimetres.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Core.Translation;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Editing;
using Solsarel.Tech.Plasma.Gui.Selection;
using Xunit;
using static Solsarel.Tests.TechPlasma.TechPlasmaFixture;

namespace Solsarel.Tests.TechPlasma
{
    public class PlasmaTechVmTests
    {
        private class RemoveOnClose : ICommandHandler<CloseFileCommand<PlasmaTechRepository>>
        {
            private readonly MultiDocumentWorkspace<PlasmaTechRepository> workspace_;
            public RemoveOnClose(MultiDocumentWorkspace<PlasmaTechRepository> workspace) => workspace_ = workspace;
            public bool Enabled => true;
            public IObservable<bool> EnabledObs => Observable.Return(true);
            public void Execute(CloseFileCommand<PlasmaTechRepository> command) => workspace_.Remove(command.Document);
        }

        [Fact]
        public async Task EntryIsAddedCopiedPastedAndDeletedInTheEditor()
        {
            var repo = CreateRepository();
            var factory = new PlasmaTechEditingVmFactory();
            factory.RegisterGenericTypes(typeof(PlasmaTechRepositoryDescription).Assembly);
            var services = new PlasmaTechEditingVmCommonServices(new TestSchedulers(), new NoTranslationTranslator(), new TestClipboard(), Units, factory);
            // TestSchedulers runs dispatcher work on Scheduler.Immediate, so each command's
            // effects are visible to the very next assert.
            var workspace = new MultiDocumentWorkspace<PlasmaTechRepository>(new TestSchedulers());
            var workspaceVm = new MultiPlasmaTechEditorWorkspaceVm(services, workspace, new RemoveOnClose(workspace));
            workspaceVm.Activator.Activate();
            workspace.Add(repo);
            repo.UnsavedChanges = false;

            var gases = (UniqueEntityEntryVm<Gas>)workspaceVm.Documents.Single().GasesVm;
            Assert.IsType<GasVm>(gases.EditableVms.First());
            // The fixture has Oxygen and Air, so AddNew makes a third gas, named "New Gas".
            await gases.AddNew.Execute();
            Assert.Contains(repo.AssistGases.Entities.Items, g => g.Name == "New Gas");

            // Only the Oxygen entry is selected, so copy, paste and delete all act on it.
            gases.SelectedVms = gases.EditableVms.Where(vm => ((Gas)vm.ModelObject).Name == "Oxygen").ToList();
            await gases.CopySelected.Execute();
            await gases.Paste.Execute();
            Assert.Equal(4, repo.AssistGases.Count);
            Assert.Equal(4, gases.EditableVms.Count);
            Assert.Single(repo.AssistGases.Entities.Items, g => g.Name == "Oxygen");

            // The selection still holds the original Oxygen entry, so deleting it leaves no gas
            // named Oxygen.
            await gases.DeleteSelected.Execute();
            Assert.DoesNotContain(repo.AssistGases.Entities.Items, g => g.Name == "Oxygen");
            Assert.True(repo.UnsavedChanges);

            await workspaceVm.CloseCommand.Execute();
            Assert.Empty(workspaceVm.Documents);
        }

        [Fact]
        public void OverrideAppliesACustomSettingInTheUserUnits()
        {
            var controller = new PlasmaTechSelectionController(CreateRepository());
            var vmFactory = new PlasmaTechSelectionVmFactory();
            var services = new PlasmaTechSelectionVmCommonServices(new TestSchedulers(), new NoTranslationTranslator(), Units, vmFactory);
            var vm = (CutSettingOverrideVm)vmFactory.Create(new PlasmaTechSelectionVmFactoryArgs(services, typeof(CutSettingOverrideVm), techSettingController: controller));
            vm.Activator.Activate();
            // 120 is the voltage of fixture setting 1, which is 0.25 in at quality 1.
            Assert.Equal(120, controller.TechSelection.ActiveCutSetting.Voltage);
            // Returns false while EnableOverride is still off.
            Assert.False(vm.ApplyOverride());

            vm.EnableOverride = true;
            // Set through the input's DisplayValue as typed text, and after it CanApplyOverride
            // turns true.
            vm.VoltageInputVm.UserInput.DisplayValue = "131";
            Assert.True(vm.CanApplyOverride);
            Assert.True(vm.ApplyOverride());

            var selection = controller.TechSelection;
            // The applied setting keeps the typed 131 and has quality -1, not the table's 1.
            Assert.Equal((131.0, -1), (selection.ActiveCutSetting.Voltage, selection.ActiveCutSetting.Quality));
            Assert.Equal("mm", selection.ActiveLinearUnits.Abbreviation);
            // The table is in inches and the user units are mm: cut height 0.06 × 25.4 = 1.524 and
            // thickness 0.25 × 25.4 = 6.35.
            Assert.Equal(1.524, selection.ActiveCutSetting.CutHeight, 3);
            Assert.Equal(6.35, selection.ActiveCutSetting.MaterialThickness, 3);
        }
    }
}
