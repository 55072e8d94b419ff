/*
 * Non-generic base so the XAML view can derive from ReactiveUserControl<EthercatDeviceStatusVm>.
 */
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status;

public class EthercatDeviceStatusViewBase : ReactiveUserControl<EthercatDeviceStatusVm>
{
}
