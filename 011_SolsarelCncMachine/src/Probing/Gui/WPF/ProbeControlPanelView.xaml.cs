/*
 * Declares a ReactiveUserControl base typed to ProbeControlPanelVm, and a panel view whose
 * constructor only loads its XAML and sets up no bindings in code.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Probing.Gui.WPF 
{
    public class ProbeControlPanelViewBase: ReactiveUserControl<ProbeControlPanelVm>
    {
    }
    
    public partial class ProbeControlPanelView
    {
        public ProbeControlPanelView()
        {
            InitializeComponent();
        }
    }
}
