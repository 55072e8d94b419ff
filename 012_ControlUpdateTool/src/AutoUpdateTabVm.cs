/*
 * Wraps an automatic-update view model in a tab titled "Automatic" with the "Send" icon.
 */
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Tabs;

namespace ControlUpdateTool
{
    public class AutoUpdateTabVm : TabVm
    {
        public AutoUpdateTabVm(VmBase viewModel) : base(viewModel)
        {
            Title = "Automatic";
            IconKey = "Send";
        }
    }
}
