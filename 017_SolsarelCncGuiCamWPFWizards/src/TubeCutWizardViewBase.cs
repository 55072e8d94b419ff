using Solsarel.Cnc.Cam.Wizards.Cutting;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    /// <summary>
    /// Non-generic base so the XAML root can derive from ReactiveUserControl, which XAML cannot
    /// name with a type argument.
    /// </summary>
    public class TubeCutWizardViewBase : ReactiveUserControl<TubeCutWizardVm>
    {
        public TubeCutWizardViewBase()
        {
        }
    }
}
