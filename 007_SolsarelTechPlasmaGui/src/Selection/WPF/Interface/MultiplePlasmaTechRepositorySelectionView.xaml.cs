/*
 * Defines the base that fixes the repository selection view's view model type.
 */
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Selection.WPF.Interface;

public class MultiplePlasmaTechRepositorySelectionViewBase : ReactiveUserControl<MultiplePlasmaTechRepositorySelectionVm> {}
