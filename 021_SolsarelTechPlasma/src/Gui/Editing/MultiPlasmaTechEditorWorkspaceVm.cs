/*
 * Shows the open plasma technology repositories as editor tabs and keeps the selected tab and the
 * workspace's active document in step in both directions. The constructor rejects null
 * dependencies and builds CloseCommand, which is enabled only while the close handler's EnabledObs
 * allows it. While the view is activated, Workspace.Documents is projected into Documents, and
 * each view model is disposed when its document leaves the list. Selecting a tab writes its model
 * to Workspace.ActiveDocument, and a change there selects the tab whose Model matches, or null
 * when none does. The round trip settles because RaiseAndSetIfChanged raises nothing when the same
 * view model is set again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Workspace;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class MultiPlasmaTechEditorWorkspaceVm : VmBase
    {
        public IWorkspace<PlasmaTechRepository> Workspace { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        /// <summary>
        /// Null until the first activation, because Bind assigns documentsRo_ only inside the
        /// activation block.
        /// </summary>
        public ReadOnlyObservableCollection<PlasmaTechRepositoryVm> Documents =>
            documentsRo_;

        public PlasmaTechRepositoryVm ActiveDocumentVm
        {
            get => activeDocumentVm_;
            set =>
                this.RaiseAndSetIfChanged(ref activeDocumentVm_, value);
        }

        public MultiPlasmaTechEditorWorkspaceVm(PlasmaTechEditingVmCommonServices vmScope,
            IWorkspace<PlasmaTechRepository> workspace,
            ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closeFileCommand)
            : base(vmScope?.SchedulerProvider, vmScope?.Translator)
        {
            vmScope_ = vmScope ?? throw new ArgumentNullException(nameof(vmScope));
            closeFileCommand_ = closeFileCommand ?? throw new ArgumentNullException(nameof(closeFileCommand));
            Workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));

            // Closes the workspace's active document while the handler allows it.
            CloseCommand = ReactiveCommand.Create(
                () => { closeFileCommand_.Execute(new CloseFileCommand<PlasmaTechRepository>(Workspace.ActiveDocument)); },
                closeFileCommand_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

            this.WhenActivated(disposables =>
            {
                // Each open repository gets the editor the factory registers for it.
                Workspace.Documents.Connect()
                    .Transform(doc =>
                    {
                        // The cast requires the factory to return a PlasmaTechRepositoryVm for
                        // these arguments; any other type throws InvalidCastException inside the
                        // pipeline.
                        var vm = (PlasmaTechRepositoryVm)vmScope_.Factory.Create(new PlasmaTechEditingVmFactoryArgs(vmScope_, doc));
                        vm.AssignModel(doc);
                        return vm;
                    })
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Bind(out documentsRo_)
                    .DisposeMany()
                    .Subscribe()
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ActiveDocumentVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(vm => Workspace.ActiveDocument = vm?.Model)
                    .DisposeWith(disposables);

                // A new, opened or remaining document the workspace makes active is the tab shown.
                Workspace.WhenAnyValue(x => x.ActiveDocument)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(doc => ActiveDocumentVm = Documents.FirstOrDefault(vm => vm.Model == doc))
                    .DisposeWith(disposables);
            });
        }

        private readonly PlasmaTechEditingVmCommonServices vmScope_;
        private readonly ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closeFileCommand_;

        private ReadOnlyObservableCollection<PlasmaTechRepositoryVm> documentsRo_;
        private PlasmaTechRepositoryVm activeDocumentVm_;

    }
}
