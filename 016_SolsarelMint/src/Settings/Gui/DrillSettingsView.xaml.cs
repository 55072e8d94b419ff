/*
 * Declares the typed ReactiveUI base for the drill settings view.
 */
namespace Solsarel.Mint.Settings.Gui;

using ReactiveUI;

public class DrillSettingsViewBase : ReactiveUserControl<DrillSettingsVm>
{
}
