/*
 * Backs the offsets workspace. It builds the tool-offset and work-offset editors around the shared
 * services and one key locker, and it exposes the machine controls and an optional menu set. While
 * active, it keeps a read-only banner in step with both offset controllers' enabled state. It logs
 * each activation and deactivation under a shared id. When a tool offset is selected, it makes the
 * tool changer select that offset's tool.
 */
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Offsets.Tooling.Gui;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Offsets.Work.Gui;
using Solsarel.Cnc.Machine.Pose.Gui;
using Solsarel.Cnc.Machine.Tooling.Gui;
using Solsarel.Cnc.Workspaces;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Menus;
using ReactiveUI;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Solsarel.Mint.Workspaces.Offsets
{
    public class OffsetWorkspaceVm : VmBase, IHasMenuContributions
    {
        private static readonly ILogger log_ = Log.ForContext<OffsetWorkspaceVm>();

        private readonly MenuContributionSet commonMachineMenuContributions_;
        private readonly EditingVmCommonServices services_;
        private readonly IToolOffsetController toolOffsetController_;
        private readonly IWorkOffsetController workOffsetController_;
        private readonly ICommandHandler<LockKeysCommand> keyLocker_;

        /// <summary>
        /// Returns an empty sequence when no common set was supplied, so menu consumers never
        /// receive a null entry.
        /// </summary>
        public IEnumerable<MenuContributionSet> MenuContributionSets => commonMachineMenuContributions_ != null ? new[] {
            commonMachineMenuContributions_,
        } : Array.Empty<MenuContributionSet>();

        public MachineControlsVm MachineControlsVm { get; }
        public ToolOffsetsVm ToolOffsetsVm { get; }
        public WorkOffsetsVm WorkOffsetsVm { get; }

        #region Read-only banner

        // Populated only while an edit is not possible; empty otherwise.
        private string editNoticeTitle_ = string.Empty;
        public string EditNoticeTitle
        {
            get => editNoticeTitle_;
            // Change notification is raised only when the text actually differs, and the view's
            // banner bindings react to that notification.
            private set => this.RaiseAndSetIfChanged(ref editNoticeTitle_, value);
        }

        private string editNoticeDetail_ = string.Empty;
        public string EditNoticeDetail
        {
            get => editNoticeDetail_;
            private set => this.RaiseAndSetIfChanged(ref editNoticeDetail_, value);
        }

        #endregion Read-only banner

        public OffsetWorkspaceVm(EditingVmCommonServices services, IToolOffsetController toolOffsetController, IWorkOffsetController workOffsetController,
                                 ICommandHandler<LockKeysCommand> keyLocker, MachineControlsVm machineControlsVm, MenuContributionSet commonMachineMenuContributions)
            : base(services.SchedulerProvider, services.Translator)
        {
            Title = "Offsets";
            services_ = services ?? throw new ArgumentNullException(nameof(services));
            toolOffsetController_ = toolOffsetController ?? throw new ArgumentNullException(nameof(toolOffsetController));
            workOffsetController_ = workOffsetController ?? throw new ArgumentNullException(nameof(workOffsetController));
            keyLocker_ = keyLocker ?? throw new ArgumentNullException(nameof(keyLocker));
            MachineControlsVm = machineControlsVm ?? throw new ArgumentNullException(nameof(machineControlsVm));
            // This may be null; MenuContributionSets handles that case.
            commonMachineMenuContributions_ = commonMachineMenuContributions;

            // Both editors share the same services and key locker instance.
            ToolOffsetsVm = new ToolOffsetsVm(services_, toolOffsetController_, keyLocker_);
            WorkOffsetsVm = new WorkOffsetsVm(services_, workOffsetController_, keyLocker_);

            this.WhenActivated(disposables =>
            {
                // Explain read-only state: work-offset editing and tool-offset
                // editing each depend on their controller being enabled.
                Observable.CombineLatest(
                        workOffsetController_.EnabledObs.StartWith(workOffsetController_.Enabled),
                        toolOffsetController_.EnabledObs.StartWith(toolOffsetController_.Enabled),
                        (work, tool) => new { Work = work, Tool = tool })
                    .DistinctUntilChanged()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(state =>
                    {
                        // Work takes precedence. Work false gives the program message whatever the
                        // tool state is. Work true with tool false gives the waiting message. Both
                        // true clears both strings, which collapses the banner.
                        EditNoticeDetail = !state.Work
                            ? Translator.Translate("Finish or stop the program before editing offsets.")
                            : !state.Tool
                                ? Translator.Translate("Waiting for the controller to be ready.")
                                : string.Empty;
                        EditNoticeTitle = !state.Work ? Translator.Translate("Offsets are read-only")
                            : !state.Tool ? Translator.Translate("Tool offsets are read-only")
                            : string.Empty;
                    })
                    .DisposeWith(disposables);

                // A fresh id for each activation pairs each activated log line with its matching
                // deactivated line.
                var activationId = Guid.NewGuid();
                log_.Information("Offsets workspace activated ActivationId={ActivationId}", activationId);
                // This disposable is added to the activation's disposables, so the deactivation
                // message is written when the workspace deactivates.
                Disposable.Create(() =>
                {
                    log_.Information("Offsets workspace deactivated ActivationId={ActivationId}", activationId);
                }).DisposeWith(disposables);

                // WhenAnyValue emits the current selection on activation and then on each change,
                // including changes to null.
                this.WhenAnyValue(x => x.ToolOffsetsVm.SelectedOffsetVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(offset =>
                   {
                       // A null selection, or one without a model, leaves the tool changer's
                       // selection unchanged. Otherwise the offset's Index becomes the selected
                       // tool value; for example, an offset with Index 3 sets the selected tool to
                       // 3.
                       if (offset?.Model == null)
                           return;

                       // Select the tool of the selected offset.
                       MachineControlsVm.ToolChangerActionsVm.SelectedToolVm.SetValue(offset.Model.Index);
                   })
                .DisposeWith(disposables);
            });
        }

    }
}
