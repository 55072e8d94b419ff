using Solsarel.Core.Gui;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Base of the plasma technology editors: an <see cref="EditableVmBase{T}"/> that also carries
    /// the editing factory, so editors can build the editors of their children.
    /// </summary>
    public class PlasmaTechEditableVmBase<T> : EditableVmBase<T>, IPlasmaTechEditingVm
    {
        public PlasmaTechEditableVmBase(PlasmaTechEditingVmCommonServices services) : base(services)
        {
            PlasmaEditingServices = services;
        }

        public PlasmaTechEditingVmCommonServices PlasmaEditingServices { get; }
    }
}
