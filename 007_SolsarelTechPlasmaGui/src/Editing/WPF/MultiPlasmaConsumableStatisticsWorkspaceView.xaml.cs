/*
 * Gives the statistics workspace view a non-generic base, typed to its view model, that XAML can
 * use.
 */
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF
{
    public class MultiPlasmaConsumableStatisticsWorkspaceViewBase: ReactiveUserControl<MultiplePlasmaConsumableStatisticsWorkspaceVm> { }
}
