using ReactiveUI;

namespace Solsarel.Cnc.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Gives MachineCutSettingOverrideView a non-generic XAML root with a
    /// MachineCutSettingOverrideVm view model.
    /// </summary>
    public class MachineCutSettingOverrideViewBase : ReactiveUserControl<MachineCutSettingOverrideVm>
    {
    }
}
