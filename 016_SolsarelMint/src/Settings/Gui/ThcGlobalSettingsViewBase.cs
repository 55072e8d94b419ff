/*
 * Gives the THC global settings view a ReactiveUserControl base typed to ThcGlobalSettingsVm.
 */
using ReactiveUI;

namespace Solsarel.Mint.Settings.Gui
{
    public class ThcGlobalSettingsViewBase
        : ReactiveUserControl<ThcGlobalSettingsVm>
    {
    }
}
