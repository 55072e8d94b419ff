/*
 * Tab wrapper that shows a hosted view model under the title "EtherCAT Slaves" with the
 * ArrowDownBold icon key.
 */
using Solsarel.Core.Command;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;

namespace ControlUpdateTool.Control
{
    public class EthercatUpdateTabVm : TabVm
    {
        public EthercatUpdateTabVm(VmBase viewModel)
            : base(viewModel)
        {
            Title = "EtherCAT Slaves";
            IconKey = "ArrowDownBold";
        }
    }
}
