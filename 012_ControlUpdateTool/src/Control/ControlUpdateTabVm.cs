/*
 * Presents a wrapped view model as a tab titled "Controller" with the "Laptop" icon key.
 */
using ReactiveUI;

using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Gui;

namespace ControlUpdateTool.Control
{
    public class ControlUpdateTabVm : TabVm
    {
        public ControlUpdateTabVm(VmBase viewModel)
            : base(viewModel)
        {
            Title = "Controller";
            IconKey = "Laptop";
        }
    }
}
