/*
 * Gives the XAML a non-generic base class typed to PlasmaSettingsVm.
 */
namespace Solsarel.Mint.Settings.Gui {
    using ReactiveUI;

    public class PlasmaSettingsViewBase : ReactiveUserControl<PlasmaSettingsVm> {
    }
}
