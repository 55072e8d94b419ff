/*
 * View model for the wizard workspace: it wraps a manager of wizard tabs and exposes the active
 * tab's view model through derived properties, alongside machine-control view models passed in.
 * While activated, it watches the active tab. On each switch it drops the previous program
 * subscription, refreshes the generated NC text and the fallback insight, raises change notices
 * for the derived properties, hides the code panel, and subscribes to the new wizard's
 * PropertyChanged when available. A wizard's own insight is preferred; a program-generating wizard
 * without one gets a shared fallback filled by reading named properties through reflection. It
 * also supplies menu contributions, including a toolbar selector built from
 * WizardSelectionMenuEntry.
 */
#nullable enable

namespace Solsarel.Cnc.Cam.Wizards
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using Solsarel.Cnc.Machine.Automatic.Gui;
    using Solsarel.Cnc.Machine.Jogging.Gui;
    using Solsarel.Cnc.Machine.Override.Gui;
    using Solsarel.Cnc.Machine.Pose.Gui;
    using Solsarel.Cnc.Workspaces;
    using Solsarel.Core.Gui;
    using Solsarel.Core.Menus;
    using Solsarel.Core.Reactive;
    using Solsarel.Core.Translation;
    using ReactiveUI;

    public class WizardWorkspaceVm : VmBase, IHasMenuContributions
    {
        /// <summary>
        /// A single instance shared by all wizards; UpdateFallbackWizardInsight overwrites its
        /// content in place instead of creating a new one.
        /// </summary>
        private readonly WizardInsightVm fallbackWizardInsight_ = new();
        private string generatedNgcTitle_ = string.Empty;
        private string debugProgramText_ = string.Empty;
        /// <summary>
        /// Null when not supplied; BuildMenuContributionSets then yields only the wizard set.
        /// </summary>
        private readonly MenuContributionSet? commonMachineMenuContributions_;
        private readonly MenuContributionSet wizardMenuContributions_;

        public WizardWorkspaceVm(
            ISchedulerProvider schedulerProvider,
            ITranslationProvider translator,
            MultipleWorkspaceManagerVm wizardManager,
            CurrentCommandsVm currentCommands,
            MachineOverrideVm machineOverride,
            MouseJogVm mouseJog,
            JogIncrementSelectionVm jogIncrement,
            AutoControlVm autoControl,
            WorkProbeOverrideVm workProbeOverride,
            MenuContributionSet? commonMachineMenuContributions = null)
            : base(schedulerProvider, translator)
        {
            this.WizardManager = wizardManager ?? throw new ArgumentNullException(nameof(wizardManager));
            this.CurrentCommandsVm = currentCommands ?? throw new ArgumentNullException(nameof(currentCommands));
            this.MachineOverrideVm = machineOverride ?? throw new ArgumentNullException(nameof(machineOverride));
            this.MouseJogVm = mouseJog ?? throw new ArgumentNullException(nameof(mouseJog));
            this.JogIncrementVm = jogIncrement ?? throw new ArgumentNullException(nameof(jogIncrement));
            this.AutoControlVm = autoControl ?? throw new ArgumentNullException(nameof(autoControl));
            this.WorkProbeOverrideVm = workProbeOverride ?? throw new ArgumentNullException(nameof(workProbeOverride));
            this.commonMachineMenuContributions_ = commonMachineMenuContributions;
            // Built once here, so each enumeration of MenuContributionSets returns the same set
            // instances.
            this.wizardMenuContributions_ = this.CreateWizardMenuContributions();
            Title = Translator.Translate("Wizards");
            ShowGeneratedCode = ReactiveCommand.Create(() => { GeneratedCodeVisible = true; });
            HideGeneratedCode = ReactiveCommand.Create(() => { GeneratedCodeVisible = false; });

            // These subscriptions exist only while the view is activated and are disposed on
            // deactivation.
            this.WhenActivated(disposables => {
                // Holds at most one program subscription; assigning a new Disposable disposes the
                // previous one.
                var activeProgramSubscription = new SerialDisposable().DisposeWith(disposables);
                this.WhenAnyValue(x => x.WizardManager.ActiveTabVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(tabChange => {
                        // Cleared first, so a late PropertyChanged event from the previous wizard
                        // cannot overwrite text after the switch.
                        activeProgramSubscription.Disposable = null;
                        UpdateGeneratedProgramText();
                        UpdateFallbackWizardInsight();
                        this.RaisePropertyChanged(nameof(ActiveWizardVm));
                        this.RaisePropertyChanged(nameof(ActiveGeneratedProgramVm));
                        this.RaisePropertyChanged(nameof(ActiveWizardInsightSource));
                        this.RaisePropertyChanged(nameof(ActiveWizardInsightVm));
                        this.RaisePropertyChanged(nameof(SharedShellActive));
                        this.RaisePropertyChanged(nameof(InsightPanelActive));
                        // The NC panel is closed on every tab change, including the initial value
                        // emitted on activation.
                        GeneratedCodeVisible = false;
                        // Only program wizards that also raise PropertyChanged are followed, and
                        // any property change on them triggers the refresh below, not just a
                        // change to the program text.
                        if (ActiveGeneratedProgramVm is System.ComponentModel.INotifyPropertyChanged notifyingProgram) {
                            activeProgramSubscription.Disposable = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(
                                    h => notifyingProgram.PropertyChanged += h,
                                    h => notifyingProgram.PropertyChanged -= h)
                                .ObserveOn(SchedulerProvider.Dispatcher)
                                .Subscribe(programChange => {
                                    // Only insight-related notices are raised here, because the
                                    // active view model and SharedShellActive change only with the
                                    // tab.
                                    UpdateGeneratedProgramText();
                                    UpdateFallbackWizardInsight();
                                    this.RaisePropertyChanged(nameof(ActiveWizardInsightVm));
                                    this.RaisePropertyChanged(nameof(InsightPanelActive));
                                });
                        }
                    })
                    .DisposeWith(disposables);
            });
        }

        public IEnumerable<MenuContributionSet> MenuContributionSets => this.BuildMenuContributionSets();

        public MultipleWorkspaceManagerVm WizardManager { get; }

        public VmBase? ActiveWizardVm => WizardManager.ActiveTabVm?.ViewModel;

        public IGeneratedProgramWizardVm? ActiveGeneratedProgramVm => ActiveWizardVm as IGeneratedProgramWizardVm;

        public IWizardInsightSource? ActiveWizardInsightSource => ActiveWizardVm as IWizardInsightSource;

        /// <summary>
        /// Resolution order: the wizard's own insight, then the shared fallback for program
        /// wizards, else null; null makes InsightPanelActive false.
        /// </summary>
        public WizardInsightVm? ActiveWizardInsightVm =>
            ActiveWizardInsightSource?.WizardInsight
            ?? (ActiveGeneratedProgramVm == null ? null : fallbackWizardInsight_);

        /// <summary>
        /// True only when the active view model implements IGeneratedProgramWizardVm.
        /// </summary>
        public bool SharedShellActive => ActiveGeneratedProgramVm != null;

        public bool InsightPanelActive => ActiveWizardInsightVm != null;

        private bool generatedCodeVisible_;
        public bool GeneratedCodeVisible
        {
            get => generatedCodeVisible_;
            set => this.RaiseAndSetIfChanged(ref generatedCodeVisible_, value);
        }

        /// <summary>
        /// Has no backing field, so UpdateGeneratedProgramText raises its change after setting
        /// DebugProgramText.
        /// </summary>
        public bool HasGeneratedCode => !string.IsNullOrWhiteSpace(DebugProgramText);

        public string ShowGeneratedCodeTitle => Translator.Translate("Show NC");

        public string CloseGeneratedCodeTitle => Translator.Translate("Close");

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> ShowGeneratedCode { get; private set; }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> HideGeneratedCode { get; private set; }

        public string GeneratedNgcTitle
        {
            get => generatedNgcTitle_;
            private set => this.RaiseAndSetIfChanged(ref generatedNgcTitle_, value);
        }

        public string DebugProgramText
        {
            get => debugProgramText_;
            private set => this.RaiseAndSetIfChanged(ref debugProgramText_, value);
        }

        public CurrentCommandsVm CurrentCommandsVm { get; }

        public MachineOverrideVm MachineOverrideVm { get; }

        public MouseJogVm MouseJogVm { get; }

        public JogIncrementSelectionVm JogIncrementVm { get; }

        public AutoControlVm AutoControlVm { get; }

        public WorkProbeOverrideVm WorkProbeOverrideVm { get; }

        private void UpdateGeneratedProgramText()
        {
            GeneratedNgcTitle = this.ActiveGeneratedProgramVm?.GeneratedNgcTitle ?? string.Empty;
            DebugProgramText = this.ActiveGeneratedProgramVm?.DebugProgramText ?? string.Empty;
            this.RaisePropertyChanged(nameof(HasGeneratedCode));
        }

        private void UpdateFallbackWizardInsight()
        {
            // Only a program wizard without an insight source is handled; in every other case the
            // fallback content is left unchanged.
            if (ActiveWizardInsightSource != null || ActiveGeneratedProgramVm == null) {
                return;
            }

            string title = ActiveWizardVm?.Title ?? Translator.Translate("Wizard");
            string details = GetStringProperty(ActiveWizardVm, "Description");
            // Status is the first non-blank of ProgramStatusText, InputStatusText and
            // RunStatusText; for example, an empty ProgramStatusText and an InputStatusText of
            // "Ready" give "Ready".
            string status = GetStringProperty(ActiveWizardVm, "ProgramStatusText");
            if (string.IsNullOrWhiteSpace(status)) {
                status = GetStringProperty(ActiveWizardVm, "InputStatusText");
            }

            if (string.IsNullOrWhiteSpace(status)) {
                status = GetStringProperty(ActiveWizardVm, "RunStatusText");
            }

            // With all three texts blank, the boolean GeneratedProgramIsCurrent chooses between
            // two translated texts; a missing property counts as false and gives "Setup".
            if (string.IsNullOrWhiteSpace(status)) {
                status = GetBoolProperty(ActiveWizardVm, "GeneratedProgramIsCurrent")
                    ? Translator.Translate("Generated program is current")
                    : Translator.Translate("Setup");
            }

            // Both metric lists and the string list are passed empty, so the fallback carries only
            // a title, a status and details.
            fallbackWizardInsight_.SetContent(title, status, details, Enumerable.Empty<WizardInsightMetricVm>(), Enumerable.Empty<WizardInsightMetricVm>(), Enumerable.Empty<string>());
        }

        private static string GetStringProperty(object? source, string propertyName)
        {
            // Looks up a public property by name at runtime; a null source, a missing property or
            // a non-string value all give an empty string.
            return source?.GetType().GetProperty(propertyName)?.GetValue(source) as string ?? string.Empty;
        }

        private static bool GetBoolProperty(object? source, string propertyName)
        {
            // The is true pattern accepts only a boxed true, so a missing, null or non-bool
            // property reads as false.
            return source?.GetType().GetProperty(propertyName)?.GetValue(source) is true;
        }

        /// <summary>
        /// The common machine set, when present, comes before the wizard set.
        /// </summary>
        private IEnumerable<MenuContributionSet> BuildMenuContributionSets()
        {
            if (this.commonMachineMenuContributions_ != null) {
                yield return this.commonMachineMenuContributions_;
            }

            if (this.wizardMenuContributions_ != null) {
                yield return this.wizardMenuContributions_;
            }
        }

        private MenuContributionSet CreateWizardMenuContributions()
        {
            return new MenuContributionSet(
                "wizard-workspace-controls",
                new[] {
                    new MenuContribution {
                        Id = "wizard.workspace.selector",
                        Placement = MenuPlacement.Toolbar,
                        GroupName = "WIZARD_WORKSPACE_TOOLBAR_GROUP",
                        GroupTitle = "Select Wizard",
                        GroupOrder = 60,
                        EntryOrder = 10,
                        CreateEntry = () => new WizardSelectionMenuEntry(this.SchedulerProvider, this.WizardManager)
                    }
                });
        }
    }
}
