using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Command;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Command;
using Solsarel.Core.Locale;
using Solsarel.Core.Workspace;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Holds the open settings documents and tracks which one is active.
    /// </summary>
    public class MultiPlasmaTechEditorWorkspaceVm : VmBase
    {
        public IWorkspace<PlasmaTechRepository> Workspace { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        public ReadOnlyObservableCollection<PlasmaTechRepositoryVm> Documents =>
            documentsRo_;

        /// <summary>
        /// Raises change notification only when a different document is set.
        /// </summary>
        public PlasmaTechRepositoryVm ActiveDocumentVm
        {
            get => activeDocumentVm_;
            set =>
                this.RaiseAndSetIfChanged(ref activeDocumentVm_, value);
        }

        private readonly PlasmaTechEditingVmCommonServices vmScope_;
        /// <summary>
        /// Handler used to close a settings file in this workspace.
        /// </summary>
        private readonly ICommandHandler<CloseFileCommand<PlasmaTechRepository>> closeFileCommand_;

        private ReadOnlyObservableCollection<PlasmaTechRepositoryVm> documentsRo_;
        private PlasmaTechRepositoryVm activeDocumentVm_;

    }
}
