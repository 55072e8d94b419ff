/*
 * Shows the documents of a consumable group alias workspace as view models and passes the chosen
 * tab to the workspace as its active document. While the view is activated, the shared factory
 * turns each document in Workspace.Documents into a view model, which is then assigned its model
 * and bound into Documents on the dispatcher. DisposeMany disposes each view model when its
 * document leaves the list, and all subscriptions end on deactivation. Setting ActiveDocumentVm
 * writes its model, or null, to Workspace.ActiveDocument.
 */
using System;
using System.Collections.ObjectModel;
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
    public class MultiPlasmaConsumableManagementWorkspaceVm : VmBase
    {
        public IWorkspace<FileConsumableGroupAliasRepository> Workspace { get; }

        /// <summary>
        /// Null until the first activation, because Bind assigns documentsRo_ only inside the
        /// activation block.
        /// </summary>
        public ReadOnlyObservableCollection<PlasmaFileConsumableGroupAliasRepositoryVm> Documents =>
            documentsRo_;

        public PlasmaFileConsumableGroupAliasRepositoryVm ActiveDocumentVm
        {
            get => activeDocumentVm_;
            set =>
                this.RaiseAndSetIfChanged(ref activeDocumentVm_, value);
        }

        public MultiPlasmaConsumableManagementWorkspaceVm(PlasmaTechEditingVmCommonServices vmScope,
            IWorkspace<FileConsumableGroupAliasRepository> workspace)
            : base(vmScope?.SchedulerProvider, vmScope?.Translator)
        {
            vmScope_ = vmScope ?? throw new ArgumentNullException(nameof(vmScope));
            Workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));

            this.WhenActivated(disposables =>
            {
                Workspace.Documents.Connect()
                    .Transform(doc =>
                    {
                        // The cast requires the factory to return a
                        // PlasmaFileConsumableGroupAliasRepositoryVm for these arguments; any
                        // other type throws InvalidCastException inside the pipeline.
                        var vm = (PlasmaFileConsumableGroupAliasRepositoryVm)vmScope_.Factory.Create(new PlasmaTechEditingVmFactoryArgs(vmScope_, doc));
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
            });
        }

        private readonly PlasmaTechEditingVmCommonServices vmScope_;
        private readonly ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closeFileCommand_;

        private ReadOnlyObservableCollection<PlasmaFileConsumableGroupAliasRepositoryVm> documentsRo_;
        private PlasmaFileConsumableGroupAliasRepositoryVm activeDocumentVm_;
    }
}
