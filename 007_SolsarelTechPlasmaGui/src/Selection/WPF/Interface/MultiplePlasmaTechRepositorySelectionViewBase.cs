/*
 * Gives the XAML view a non-generic base class typed to MultiplePlasmaTechRepositorySelectionVm.
 */
using Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    using System.Windows;
    using ReactiveUI;

    public class MultiplePlasmaTechRepositorySelectionViewBase : ReactiveUserControl<MultiplePlasmaTechRepositorySelectionVm>
    {
    }
}
