/*
 * Groups the sub view models for one plasma tech repository: material, technology and gas, cut
 * setting, and consumable selection. Each is produced through the shared factory with this
 * repository's tech selection controller. Only the consumable selection view model also receives
 * the consumable controller. All four are created once in the constructor and exposed as get-only
 * properties.
 */
using Solsarel.Core.Gui;
using System;
using Solsarel.Core.Unique;
using DynamicData;
using DynamicData.Binding;
using Solsarel.Core.Units;
using System.Reactive;
using System.Reactive.Linq;
using Solsarel.Core.Dialog;
using System.Reactive.Disposables;
using Solsarel.Core.Reactive;
using System.IO;
using Solsarel.Tech.Plasma.Gui.Editing;
using ReactiveUI;
using DynamicData.Kernel;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class PlasmaTechSelectionVm : PlasmaTechSelectionVmBase
    {
        public IPlasmaTechSelectionController TechSelectionController { get; }

        public IPlasmaConsumableSelectionController ConsumableSelectionController { get; }   

        /// <summary>
        /// Null when the controller has no repository or the repository has no description.
        /// </summary>
        public string RepositoryName { get { return TechSelectionController.Repository?.Description?.Name; } }

        public PlasmaTechSelectionVmBase MaterialSelectionVm { get; }

        public TechSettingConsumableSelectionVm TechSettingConsumablesSelectionVm { get; }
        public PlasmaTechSelectionVmBase CutSettingSelectionVm { get; }
        public ConsumableSelectionVm ConsumableSelectionVm { get; }       

        public PlasmaTechSelectionVm(PlasmaTechSelectionVmCommonServices commonServices, IPlasmaTechSelectionController techSelectionController, IPlasmaConsumableSelectionController consumableSelectionController)
            : base(commonServices)
        {
            TechSelectionController = techSelectionController ?? throw new ArgumentNullException(nameof(techSelectionController));
            // Both controllers are required, and a null argument throws before any sub view model
            // is created.
            ConsumableSelectionController = consumableSelectionController ?? throw new ArgumentNullException(nameof(consumableSelectionController));

            // With PlasmaTechSelectionVmFactory, every type requested here must be registered, or
            // Create throws NotSupportedException.
            var matVmFArgs = new PlasmaTechSelectionVmFactoryArgs(CommonServices, typeof(MaterialSelectionVm), techSettingController: TechSelectionController);
            MaterialSelectionVm = Factory.Create(matVmFArgs);

            var techVmFArgs = new PlasmaTechSelectionVmFactoryArgs(CommonServices, typeof(TechSettingConsumableSelectionVm), techSettingController: TechSelectionController);
            // The as cast yields null instead of throwing if the factory returns a different type.
            TechSettingConsumablesSelectionVm = Factory.Create(techVmFArgs) as TechSettingConsumableSelectionVm;

            var csVmFArgs = new PlasmaTechSelectionVmFactoryArgs(CommonServices, typeof(CutSettingSelectionVm), techSettingController: TechSelectionController);
            CutSettingSelectionVm = Factory.Create(csVmFArgs);
            
            var consVmFargs = new PlasmaTechSelectionVmFactoryArgs(CommonServices, typeof(ConsumableSelectionVm), techSettingController: TechSelectionController, consumableController: consumableSelectionController);
            ConsumableSelectionVm = Factory.Create(consVmFargs) as ConsumableSelectionVm;
        }
    }
}
