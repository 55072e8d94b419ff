/*
 * Tab wrapper that shows a hosted view model under the title Flash with the Memory icon key.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;

namespace ControlUpdateTool.Flash
{
    public class RemoteFlashTabVm : TabVm
    {
        public RemoteFlashTabVm(VmBase viewModel)
            : base(viewModel)
        {
            Title = "Flash";
            IconKey = "Memory";
        }
    }
}
