using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    /// <summary>
    /// Interaktionslogik für TechSettingConsumableSelectionView.xaml
    /// </summary>
    public class TechSettingConsumableSelectionViewBase : ReactiveUserControl<TechSettingConsumableSelectionVm>
    {
    }
}
