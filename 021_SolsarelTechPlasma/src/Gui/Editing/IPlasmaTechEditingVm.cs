using Solsarel.Core.Gui;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// An editor of one plasma technology object, created by <see cref="PlasmaTechEditingVmFactory"/>
    /// for the object's type and given its model without knowing that type.
    /// </summary>
    public interface IPlasmaTechEditingVm : IEditableVm
    {
    }
}
