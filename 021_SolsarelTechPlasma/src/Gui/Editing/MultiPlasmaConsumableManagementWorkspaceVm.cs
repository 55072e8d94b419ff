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
    /// <summary>
    /// Holds the open consumable alias documents and tracks which one is active.
    /// </summary>
    public class MultiPlasmaConsumableManagementWorkspaceVm : VmBase
    {
        public IWorkspace<FileConsumableGroupAliasRepository> Workspace { get; }

        public ReadOnlyObservableCollection<PlasmaFileConsumableGroupAliasRepositoryVm> Documents =>
            documentsRo_;

        /// <summary>
        /// Raises change notification only when a different document is set.
        /// </summary>
        public PlasmaFileConsumableGroupAliasRepositoryVm ActiveDocumentVm
        {
            get => activeDocumentVm_;
            set =>
                this.RaiseAndSetIfChanged(ref activeDocumentVm_, value);
        }

        private readonly PlasmaTechEditingVmCommonServices vmScope_;
        private readonly ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closeFileCommand_;

        private ReadOnlyObservableCollection<PlasmaFileConsumableGroupAliasRepositoryVm> documentsRo_;
        private PlasmaFileConsumableGroupAliasRepositoryVm activeDocumentVm_;
    }
}
