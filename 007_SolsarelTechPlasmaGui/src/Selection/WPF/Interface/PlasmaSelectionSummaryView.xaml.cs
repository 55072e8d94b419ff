/*
 * Declares the reactive user control base that types the summary view's view model.
 */
using Solsarel.Tech.Plasma;
using ReactiveUI;
using System.Windows;
using System.Windows.Controls;


namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface
{
    public class PlasmaSelectionSummaryViewBase : ReactiveUserControl<MultiPlasmaCutSettingSummaryVm> { }
}
