/*
 * Gives the probe-corner view a non-generic base typed to ProbeCornerWizardVm, since XAML roots
 * cannot name generic types.
 */
using Solsarel.Cnc.Cam.Wizards;
using ReactiveUI;

namespace Solsarel.Cnc.Gui.Cam.WPF.Wizards
{
  public class ProbeCornerWizardViewBase : ReactiveUserControl<ProbeCornerWizardVm>
  {
  }
}
