using System;
using Solsarel.Core.Factory;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Asks the editing factory for the editor of one model; the model's type is the lookup key.
    /// </summary>
    public class PlasmaTechEditingVmFactoryArgs : IGenericFactoryTypeArgs
    {
        public PlasmaTechEditingVmCommonServices CommonServices { get; }
        public object Model { get; }

        public PlasmaTechEditingVmFactoryArgs(PlasmaTechEditingVmCommonServices commonServices, object model)
        {
            CommonServices = commonServices ?? throw new ArgumentNullException(nameof(commonServices));
            Model = model ?? throw new ArgumentNullException(nameof(model));
        }

        public Type GetFactoryType() => Model.GetType();
    }
}
