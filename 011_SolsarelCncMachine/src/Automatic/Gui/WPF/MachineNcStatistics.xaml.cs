/*
 * Non-generic base letting XAML derive from a typed ReactiveUI user control.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Machine.Automatic.Gui.WPF
{
  public class MachineNcStatisticsViewBase : ReactiveUserControl<MachineNcStatisticsVm>
  {
  }
}
