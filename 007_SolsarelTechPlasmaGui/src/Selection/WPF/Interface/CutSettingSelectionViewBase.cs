using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Non-generic base that CutSettingSelectionView.xaml uses as its root, fixing the view model
    /// type to CutSettingSelectionVm.
    /// </summary>
    public class CutSettingSelectionViewBase : ReactiveUserControl<CutSettingSelectionVm>
    {
    }
}
