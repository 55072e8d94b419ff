/*
 * Carries what the view model factory needs to build one view model: the shared services, the view
 * model type to create, and up to four optional controllers or providers. Only the services and
 * the type are required, and which optional values matter depends on the creator registered for
 * that type.
 */
using Solsarel.Core.Factory;
using System;

namespace Solsarel.Tech.Plasma.Gui.Selection
{
    public class PlasmaTechSelectionVmFactoryArgs : IGenericFactoryTypeArgs
    {
        public PlasmaTechSelectionVmCommonServices CommonServices { get; }        
        public Type VmType { get; }

        public IPlasmaTechSelectionController TechSettingController { get; }
        public IPlasmaTechSelectionProvider TechSelectionProvider { get; }     

        public IPlasmaConsumableSelectionController ConsumableController { get;  }
        public IPlasmaConsumableSelectionProvider ConsumableSelectionProvider { get; }

        public PlasmaTechSelectionVmFactoryArgs(            
            PlasmaTechSelectionVmCommonServices commonServices, 
            Type vmType, 
            IPlasmaTechSelectionController techSettingController = null, 
            IPlasmaTechSelectionProvider techSelectionProvider = null,
            IPlasmaConsumableSelectionController consumableController = null,
            IPlasmaConsumableSelectionProvider consumableSelectionProvider = null)
        {           
            CommonServices = commonServices ?? throw new ArgumentNullException(nameof(commonServices));
            VmType = vmType ?? throw new ArgumentNullException(nameof(vmType));

            // Optional values are stored as given, including null, so a creator that needs one
            // receives null when the caller omitted it.
            TechSettingController = techSettingController;
            TechSelectionProvider = techSelectionProvider;
            ConsumableController = consumableController;
            ConsumableSelectionProvider = consumableSelectionProvider;
        }        

        /// <summary>
        /// Reports VmType as the key used for factory dispatch.
        /// </summary>
        public Type GetFactoryType()
        {
            return VmType;
        }
    }
}
