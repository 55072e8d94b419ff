/*
 * Declares a non-generic reactive user control base whose view model is MouseJog4L2RCVm.
 */
using MahApps.Metro.IconPacks;
using ReactiveUI;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    public class MouseJog4L2RCViewBase : ReactiveUserControl<MouseJog4L2RCVm> { }
}
