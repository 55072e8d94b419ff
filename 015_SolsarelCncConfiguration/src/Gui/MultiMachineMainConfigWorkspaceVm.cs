/*
 * Shows every open main-configuration file of a workspace as its own editable document. While
 * activated, the workspace's document list is mirrored into Documents: each file gets a freshly
 * built config view model, wrapped for the hierarchy and paired with the file. The workspace title
 * is translated into Title. Selecting an ActiveDocumentVm sets the workspace's active document.
 * CloseCommand closes whatever the workspace marks as active, so the selection flow and the close
 * command share Workspace.ActiveDocument.
 */
using DynamicData;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using Solsarel.Core.Gui;
using Solsarel.Core.Workspace;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class MultiMachineMainConfigWorkspaceVm : VmBase
    {
        #region Properties

        public MachineMainConfigWrapperVm ActiveDocumentVm
        {
            get { return activeDocumentVm_; }
            set
            {
                this.RaiseAndSetIfChanged(ref activeDocumentVm_, value, nameof(ActiveDocumentVm));
            }
        }

        /// <summary>
        /// Stays null until the first activation, when Bind assigns the backing field.
        /// </summary>
        public ReadOnlyObservableCollection<MachineMainConfigWrapperVm> Documents { get => documentsRo_; }

        public IWorkspace<FileSerializableImmutable<MachineMainConfig>> Workspace { get; }

        public ReactiveCommand<Unit, Unit> CloseCommand { get; }

        #endregion

        #region Construction

        public MultiMachineMainConfigWorkspaceVm(EditingVmCommonServices services,
                                                 IModelVmFactory<MachineMainConfigVm> vmFactory,
                                                 IWorkspace<FileSerializableImmutable<MachineMainConfig>> workspace,
                                                 ICommandHandler<CloseFileCommand<FileSerializableImmutable<MachineMainConfig>>> closeFileCommand) : base(
                                                     services.SchedulerProvider, services.Translator)
        {
            services_ = services ?? throw new ArgumentNullException(nameof(services));
            vmFactory_ = vmFactory ?? throw new ArgumentNullException(nameof(vmFactory));
            closeFileCommand_ = closeFileCommand ?? throw new ArgumentNullException(nameof(closeFileCommand));

            Workspace = workspace ?? throw new ArgumentNullException(nameof(workspace));

            // Closes Workspace.ActiveDocument at the time the command runs. The handler's
            // EnabledObs, moved to the dispatcher, controls whether the command can run.
            CloseCommand = ReactiveCommand.Create(
                () => { closeFileCommand_.Execute(new CloseFileCommand<FileSerializableImmutable<MachineMainConfig>>(Workspace.ActiveDocument)); },
                closeFileCommand.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher));

            this.WhenActivated(disposables =>
            {
                // Each added file is turned into a view model, and the results are moved to the
                // dispatcher before Bind, so the bound collection changes on the UI thread.
                // DisposeMany disposes a view model when its file leaves the list or the
                // subscription ends.
                Workspace.Documents.Connect()
                    .Transform(doc =>
                    {
                        var cfgVm = vmFactory_.Create(typeof(MachineMainConfigVm), services_);
                        // The new config view model starts from the file's current immutable
                        // config.
                        cfgVm.AssignModel(doc.Immutable);
                        // The file is passed along, so the selection subscription can map a chosen
                        // view model back to its file.
                        return new MachineMainConfigWrapperVm(SchedulerProvider, new TopHierarchicalVm(SchedulerProvider, cfgVm), doc);
                    })
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Bind(out documentsRo_)
                    .DisposeMany()
                    .Subscribe()
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.Workspace.Title)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(title =>
                    {
                        // Translated on the dispatcher every time the workspace title changes.
                        Title = Translator.Translate(title);
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.ActiveDocumentVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(advm =>
                    {
                        if (advm == null)
                        {
                            // Clearing the selection also clears the workspace's active document,
                            // which CloseCommand reads.
                            Workspace.ActiveDocument = null;
                        }
                        else
                        {
                            // The 'as' cast yields null if the wrapper holds some other file type,
                            // which leaves the workspace with no active document.
                            Workspace.ActiveDocument = ActiveDocumentVm.ImmutableWrapper as FileSerializableImmutable<MachineMainConfig>;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        #endregion

        #region Member data

        private readonly EditingVmCommonServices services_;
        private readonly IModelVmFactory<MachineMainConfigVm> vmFactory_;
        private readonly ICommandHandler<CloseFileCommand<FileSerializableImmutable<MachineMainConfig>>> closeFileCommand_;

        private MachineMainConfigWrapperVm activeDocumentVm_;
        /// <summary>
        /// Written only by Bind, during activation.
        /// </summary>
        private ReadOnlyObservableCollection<MachineMainConfigWrapperVm> documentsRo_;

        #endregion
    }
}
