using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Wraps an editing view model as a tab. An argument that is not a VmBase reaches the base as
    /// null.
    /// </summary>
    public class PlasmaTechTabVm : TabVm
    {
        #region -- Client Interface --

        /// <remarks>
        /// The tab VM expects a general view model, so the editing VM is passed to the base
        /// as a <see cref="VmBase"/>.
        /// </remarks>
        public PlasmaTechTabVm(IPlasmaTechEditingVm tabbedVm)
            : base(tabbedVm as VmBase)
        { }

        #endregion
    }
}
