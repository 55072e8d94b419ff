/*
 * Declares a non-generic ReactiveUserControl base for a jog view's XAML.
 */
using System.Windows;
using System.Windows.Controls;
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Jogging.Gui.WPF
{
    public class MouseJog4L2RAViewBase : ReactiveUserControl<MouseJog4L2RAVm> { }
}
