/*
 * Declares a non-generic ReactiveUserControl base typed to TubePartVm, which the tube part view's
 * XAML can name.
 */
using System.Reactive.Disposables;
using System.Windows;

using Solsarel.Core.Gui;
using Solsarel.Cnc.Cam.Wizards.Cutting;

using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
    public class TubePartViewBase : ReactiveUserControl<TubePartVm> { }
}
