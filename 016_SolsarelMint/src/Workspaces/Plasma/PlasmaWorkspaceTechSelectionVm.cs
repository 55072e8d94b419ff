/*
 * Backs the workspace's plasma configuration panel. It wraps the manager's active tech selection
 * controller in an override view model and tracks whether the override radio button is chosen. On
 * each activation it rebuilds the override view model and reads the starting override state from
 * the active selection. It then follows controller changes and pushes the override flag into the
 * override view model. The settings command is also created per activation and torn down with it.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Tech.Plasma;
using Solsarel.Tech.Plasma.Gui.Selection;
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Plasma
{

    public class PlasmaWorkspaceTechSelectionVm : PlasmaTechSelectionVmBase
    {
        private readonly MultiplePlasmaTechRepositoryManager   manager_;
        private readonly PlasmaConsumableUsageController       consumableUsageController_;
        private readonly ICommandHandler<GetPlasmaTechSelectionCommand> getSelectionHandler_;

        /// <summary>
        /// Replaced whenever the active controller changes, and null while no controller is active.
        /// </summary>
        private PlasmaTechSelectionVmBase overrideVm_;
        public PlasmaTechSelectionVmBase OverrideVm
        {
            get => overrideVm_;
            private set => this.RaiseAndSetIfChanged(ref overrideVm_, value);
        }

        public MultiPlasmaCutSettingSummaryVm SummaryVm {get; private set;}

        // radio buttons
        private bool enableOverride_;
        /// <summary>
        /// Setting this also announces EnableSelection, because that property is derived; without
        /// it, bound views would keep showing the old state of the opposite radio button.
        /// </summary>
        public bool EnableOverride
        {
            get => enableOverride_;
            set
            {
                this.RaiseAndSetIfChanged(ref enableOverride_, value);
                this.RaisePropertyChanged(nameof(EnableSelection));
            }
        }
        public bool EnableSelection => !EnableOverride;


        public string OverrideTitle => Translator.Translate("OVERRIDE");


        public string AssignConsumableTitle => Translator.Translate("Select Settings...");
        public ReactiveCommand<Unit, Unit> AssignConsumableSetting {get; private set;}


        public PlasmaWorkspaceTechSelectionVm(PlasmaTechSelectionVmCommonServices commonServices, MultiplePlasmaTechRepositoryManager manager,
            PlasmaConsumableUsageController consumableUsageController, ICommandHandler<GetPlasmaTechSelectionCommand> getSelectionHandler)
        : base(commonServices)
        {
            manager_               = manager ?? throw new ArgumentNullException(nameof(manager));
            consumableUsageController_ = consumableUsageController;
            getSelectionHandler_   = getSelectionHandler ?? throw new ArgumentNullException(nameof(getSelectionHandler));

            Title                = Translator.Translate("Plasma Configuration");
            // Built once here, unlike the override view model, and shares the same manager and
            // consumable controller.
            SummaryVm            = new MultiPlasmaCutSettingSummaryVm(CommonServices, manager_, consumableUsageController_);

            this.WhenActivated(disposables =>
            {
                CreateOverrideVm(manager_.ActiveTechSelectionController);

                // Starts in override mode only when the active selection's quality equals -1. A
                // null controller, selection or active quality leaves it false.
                EnableOverride = ((IPlasmaTechSelectionProvider)manager_.ActiveTechSelectionController)?.TechSelection?.ActiveQuality is {} quality && quality.Quality == -1;

                // Emits the current controller and then each later change, moved to the dispatcher
                // before the override view model is replaced.
                this.WhenAnyValue(x => x.manager_.ActiveTechSelectionController)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(control =>
                    {
                        CreateOverrideVm(control);
                    }).DisposeWith(disposables);

                this.WhenAnyValue(x => x.EnableOverride)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(over =>
                    {
                        // Only a CutSettingOverrideVm receives the flag; any other override view
                        // model, or none, ignores it.
                        if (OverrideVm is not null)
                        {
                            if (OverrideVm is CutSettingOverrideVm overrideTechVm)
                            {
                                overrideTechVm.EnableOverride = over;
                            }
                        }
                    }).DisposeWith(disposables);

                // Recreated on each activation and disposed on deactivation, so it is null before
                // the first activation. It can run only while the handler's EnabledObs reports
                // true, and it always sends a command with null arguments.
                AssignConsumableSetting = ReactiveCommand.Create(() =>
                {
                    getSelectionHandler_.Execute(new GetPlasmaTechSelectionCommand(null, null));
                },
                                                                 getSelectionHandler_.EnabledObs.ObserveOn(SchedulerProvider.Dispatcher))
                                                         .DisposeWith(disposables);
            });
        }


        /// <summary>
        /// Deactivates the previous override view model first, so its activation subscriptions end
        /// before it is dropped. The new one is made through the common factory as a
        /// CutSettingOverrideVm for the given controller.
        /// </summary>
        private void CreateOverrideVm(IPlasmaTechSelectionController controller)
        {
            OverrideVm?.Activator.Deactivate();

            if (controller is not null)
            {
                OverrideVm = CommonServices.Factory.Create(new PlasmaTechSelectionVmFactoryArgs(CommonServices, typeof(CutSettingOverrideVm), controller, null, null, null));
            }
            else
            {
                OverrideVm = null;
            }
        }
    }
}
