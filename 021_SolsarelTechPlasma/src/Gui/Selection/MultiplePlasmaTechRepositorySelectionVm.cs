/*
 * Dialog view model for picking one of several plasma tech repositories and, for the chosen one, a
 * cut-setting override. On activation it mirrors the manager's tech selection controllers into a
 * bound collection of per-repository view models. Each of these is paired with the consumable
 * controller whose alias repository belongs to the same repository. The selected item and the
 * manager's active controller are kept in step: picking an item makes its controller active and
 * rebuilds the override view model, while the override toggle is pushed into whichever override
 * view model exists. All of this runs on the dispatcher scheduler and is disposed on deactivation.
 */
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using ReactiveUI;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class MultiplePlasmaTechRepositorySelectionVm : PlasmaTechSelectionVmBase
    {
        /// <summary>
        /// Filled by the Bind call during activation, so it is null before the view model is first
        /// activated.
        /// </summary>
        private ReadOnlyObservableCollection<PlasmaTechSelectionVm> techSettingControllers_;
        private readonly MultiplePlasmaTechRepositoryManager manager_;
        private readonly PlasmaConsumableUsageController consumableUsageController_;

        private PlasmaTechSelectionVm selectedPlasmaTechRepository_;

        private CutSettingOverrideVm overrideVm_;
        private bool enableOverride_;
        private bool summaryIsVisible_ = true;     

        public ReadOnlyObservableCollection<PlasmaTechSelectionVm> TechSettingControllers { get { return techSettingControllers_; } }

        public PlasmaTechSelectionVm SelectedPlasmaTechRepository
        {
            get { return selectedPlasmaTechRepository_; }
            set { this.RaiseAndSetIfChanged(ref selectedPlasmaTechRepository_, value); }
        }       

        public CutSettingOverrideVm OverrideVm { get => overrideVm_; private set => this.RaiseAndSetIfChanged(ref overrideVm_, value); }

        public MultiPlasmaCutSettingSummaryVm SummaryVm { get; private set; }

        public bool EnableOverride { get => enableOverride_; set => this.RaiseAndSetIfChanged(ref enableOverride_, value); }
        public bool SummaryIsVisible { get => summaryIsVisible_; set => this.RaiseAndSetIfChanged(ref summaryIsVisible_, value); }

        public string PlasmaSelectionTitle { get { return Translator.Translate("Plasma Unit"); } }
        public string OverrideTitle { get { return Translator.Translate("Override"); } }

        public MultiplePlasmaTechRepositorySelectionVm(
            PlasmaTechSelectionVmCommonServices commonServices,
            MultiplePlasmaTechRepositoryManager manager,
            PlasmaConsumableUsageController consumableUsageController)
            : base(commonServices)
        {
            manager_ = manager ?? throw new ArgumentNullException(nameof(manager)); 
            consumableUsageController_ = consumableUsageController;  

            // Built once here, outside activation, from the same manager and usage controller. The
            // usage controller is passed on as given.
            SummaryVm = new MultiPlasmaCutSettingSummaryVm(CommonServices, manager_, consumableUsageController_);

            this.WhenActivated(disposables =>
            {
                manager_.TechSelectionControllers
                    .Connect()
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Transform(cont =>
                    {
                        // Pairs by id: this is the first consumable controller whose alias
                        // repository's parent id equals this repository's description id, or null
                        // if none matches. A null result reaches the PlasmaTechSelectionVm
                        // constructor, which throws ArgumentNullException for a null consumable
                        // controller.
                        var cons = manager_.ConsumableControllers.Items.FirstOrDefault(x => x.AliasRepository.ParentRepositoryId == cont.Repository.Description.Id);

                        var vmfargs = new PlasmaTechSelectionVmFactoryArgs(CommonServices, typeof(PlasmaTechSelectionVm), techSettingController: cont, consumableController: cons);

                        var vm = Factory.Create(vmfargs) as PlasmaTechSelectionVm;
                        
                        var refCont = manager_.ActiveTechSelectionController;

                        // Preselects the item whose controller is already active. Setting
                        // SelectedPlasmaTechRepository here triggers the watcher below, which
                        // returns early because the controllers match, so the override is built
                        // only by this call.
                        if(cont == refCont)
                        {
                            SelectedPlasmaTechRepository = vm;

                            CreateOverrideVm(cont);
                        }

                        return vm;
                    })
                    .Bind(out techSettingControllers_)
                    .Subscribe()
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.SelectedPlasmaTechRepository)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(repovm =>
                    {
                        // Skips null, and skips reselecting the controller that is already active,
                        // so the initial preselection does not rebuild the override a second time.
                        if (repovm == null || repovm.TechSelectionController == manager_.ActiveTechSelectionController)
                            return;

                        // Order matters: the manager switches first, and then the override view
                        // model is built for the newly active controller.
                        manager_.AssignActiveController(repovm.TechSelectionController);
                        CreateOverrideVm(repovm.TechSelectionController);
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.EnableOverride)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(over =>
                    {
                        // Forwards each change of the flag to the current override view model.
                        // CreateOverrideVm does not copy the flag into a view model it creates
                        // later.
                        if(OverrideVm != null)
                        {
                            OverrideVm.EnableOverride = over;
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
       
        /// <summary>
        /// Replaces the override view model for the given controller. The previous one is
        /// deactivated first, so its WhenActivated subscriptions are disposed before the new one is
        /// published through OverrideVm and its change notification.
        /// </summary>
        private void CreateOverrideVm(IPlasmaTechSelectionController controller)
        {
            OverrideVm?.Activator.Deactivate();
            
            var vmfargs = new PlasmaTechSelectionVmFactoryArgs(CommonServices, typeof(CutSettingOverrideVm), techSettingController: controller);

            OverrideVm = Factory.Create(vmfargs) as CutSettingOverrideVm;
        }
    }
}
