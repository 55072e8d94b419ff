/*
 * Tab view model that wraps the given view model and shows it under the title "Torch Interface"
 * with the "Torch" icon key.
 */
using Solsarel.Core.Gui.Tabs;
using Solsarel.Core.Gui;

namespace ControlUpdateTool.Tint
{
    public class TintUpdateTabVm : TabVm
    {
        public TintUpdateTabVm(VmBase viewModel)
            : base (viewModel: viewModel)
        {
            this.Title = "Torch Interface";
            this.IconKey = "Torch";
        }

    }
}
