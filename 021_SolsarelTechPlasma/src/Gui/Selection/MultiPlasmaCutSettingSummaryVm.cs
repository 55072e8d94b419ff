/*
 * Presents a text summary of the active selection across the plasma repositories held by a
 * MultiplePlasmaTechRepositoryManager, plus consumable usage from an optional
 * PlasmaConsumableUsageController. The constructor builds a nested cut-setting summary vm and the
 * titled text vms. UpdateVms rewrites the texts from the manager's active controller and from the
 * usage controller's active consumable alias. Refreshes happen on activation and on each
 * TechSelection change that carries linear units. When a usage controller is present, they also
 * happen on consumable selection and alias changes, and every refresh is observed on the
 * dispatcher scheduler.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Solsarel.Core.Gui;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class MultiPlasmaCutSettingSummaryVm : PlasmaTechSelectionVmBase
    {
        private readonly MultiplePlasmaTechRepositoryManager manager_;
        /// <summary>
        /// May be null, and every use is guarded. Without it the consumable texts stay empty and no
        /// reset command is created.
        /// </summary>
        private readonly PlasmaConsumableUsageController consumableUsageController_;

        public TitledValueVm<string> PlasmaRepositoryNameVm { get; private set; }
        public TitledValueVm<string> MaterialVm { get; private set; }
        public TitledValueVm<string> ConsumableVm { get; private set; }
        public TitledValueVm<string> ProcessVm { get; private set; }
        public TitledValueVm<string> QualityVm { get; private set; }
        public TitledValueVm<string> PlasmaPressureVm { get; private set; }
        public TitledValueVm<string> ShieldPressureVm { get; private set; }
        public TitledValueVm<string> ConsumableGroupVm { get; private set; }
        public TitledValueVm<string> ConsumablePierceCountVm { get; private set; }
        public TitledValueVm<string> ConsumableCutTimeVm { get; private set; }

        // ui
        public ReactiveCommand<Unit, Unit> ResetConsumableStatistics { get; private set; }
        /// <summary>
        /// Translated on each read, so the label follows whatever Translator returns at that
        /// moment.
        /// </summary>
        public string ResetConsumableStatisticsTitle
        {
            get { return Translator.Translate("Clear Consumable"); }
        }

        /// <summary>
        /// Built through Factory as a CutSettingSummaryVm whose args include manager_, so it shows
        /// the numeric cut values of the same active selection.
        /// </summary>
        public PlasmaTechSelectionVmBase CutSettingSummaryVm { get; private set; }

        public MultiPlasmaCutSettingSummaryVm(PlasmaTechSelectionVmCommonServices commonServices,
            MultiplePlasmaTechRepositoryManager manager, PlasmaConsumableUsageController consumableUsageController)
        : base(commonServices)
        {
            manager_ = manager ?? throw new ArgumentNullException(nameof(manager));
            consumableUsageController_ = consumableUsageController;
            Title = Translator.Translate("Summary");

            CreateVms();

            this.WhenActivated(disposables =>
            {
                // update the UI
                UpdateVms();

                // watch selection
                this.WhenAnyValue(x => x.manager_.TechSelection)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(state =>
                    {
                        // ignore if there are no active linear units
                        if (state?.ActiveLinearUnits == null)
                        {
                            // Selections without linear units are skipped here, even though
                            // UpdateVms itself reads only names and the alias.
                            return;
                        }

                        UpdateVms();
                    })
                    .DisposeWith(disposables);

                // only do this if there is a linked consumable usage controller
                if (consumableUsageController_ != null)
                {
                    // watch the selected consumables
                    this.WhenAnyValue(x => x.manager_.SelectedConsumables)
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Subscribe(_ =>
                        {
                            // Refreshes the consumable texts whenever manager_.SelectedConsumables
                            // is replaced.
                            UpdateVms();
                        })
                        .DisposeWith(disposables);

                    // watch the consumable usage controller
                    this.WhenAnyValue(x => x.consumableUsageController_.ActiveConsumableGroupAliasChangedInternally)
                        .ObserveOn(SchedulerProvider.Dispatcher)
                        .Subscribe(_ =>
                        {
                            UpdateVms();
                        })
                        .DisposeWith(disposables);


                    // reset
                    ResetConsumableStatistics = ReactiveCommand.Create(() =>
                    {
                        // The command is rebuilt on every activation and disposed on deactivation,
                        // and its enabled state follows ResetConsumableEnabledObs. When there is
                        // no usage controller the property stays null.
                        consumableUsageController_.ResetActiveConsumable();
                    }, consumableUsageController_.ResetConsumableEnabledObs)
                    .DisposeWith(disposables);
                }
            });
        }

        /// <summary>
        /// Runs once in the constructor, so the text vms it creates exist before UpdateVms can be
        /// called.
        /// </summary>
        private void CreateVms()
        {
            // start with the summary vm
            CutSettingSummaryVm = Factory.Create(new PlasmaTechSelectionVmFactoryArgs(CommonServices,
                typeof(CutSettingSummaryVm), null, manager_, null, null));



            PlasmaRepositoryNameVm = new TitledValueVm<string>() { Title = Translator.Translate("Plasma") };
            MaterialVm = new TitledValueVm<string>() { Title = Translator.Translate("Material") };
            ConsumableVm = new TitledValueVm<string>() { Title = Translator.Translate("Technology") };
            QualityVm = new TitledValueVm<string>() { Title = Translator.Translate("Quality") };
            ProcessVm = new TitledValueVm<string>() { Title = Translator.Translate("Process") };
            ConsumableGroupVm = new TitledValueVm<string>() { Title = Translator.Translate("Consumables") };
            ConsumablePierceCountVm = new TitledValueVm<string>() { Title = Translator.Translate("Pierce Count:") };
            ConsumableCutTimeVm = new TitledValueVm<string>() { Title = Translator.Translate("Arc Timer:") };
        }

        private void UpdateVms()
        {
            // If the manager has no active controller, the repository and selection texts keep
            // their last values. Only the consumable texts below are rewritten on every call.
            if (manager_?.ActiveTechSelectionController != null)
            {
                PlasmaRepositoryNameVm.Value = manager_.ActiveTechSelectionController.Repository.Description?.Name;

                var selState = manager_?.ActiveTechSelectionController?.TechSelection;
                // update values
                if (selState != null)
                {
                    // Interpolation turns each missing part into an empty string, so a missing
                    // part shows as blank instead of throwing. For example, a missing thickness
                    // leaves the material name followed by a trailing space.
                    MaterialVm.Value = $"{selState?.ActiveMaterial?.Name} {selState?.ActiveThickness?.FriendlyName}";
                    ConsumableVm.Value = $"{selState?.ActiveConsumableGroup?.Name}";
                    ProcessVm.Value = $"{selState?.ActiveProcess?.Name}";
                    QualityVm.Value = $"{selState?.ActiveQuality?.DisplayValue}";
                }
            }

            // consumable alias update
            var groupAlias = consumableUsageController_?.ActiveConsumableGroupAlias;
            if (groupAlias != null)
            {
                ConsumableGroupVm.Value = $"{groupAlias.RepoAlias.Name}";
                ConsumablePierceCountVm.Value = $"{groupAlias.PierceCount}";
                // Cut time is stored in milliseconds and formatted by the shared helper, while the
                // pierce count is shown as its plain number.
                ConsumableCutTimeVm.Value = PlasmaTechGlobalProperties.GetTimerStringFromMilliseconds(groupAlias.CutTimeMs);
            }
            else
            {
                // With no active alias the consumable fields go blank, which also clears the
                // values of a previously active alias.
                ConsumableGroupVm.Value = string.Empty;
                ConsumablePierceCountVm.Value = string.Empty;
                ConsumableCutTimeVm.Value = string.Empty;
            }
        }
    }
}
