/*
 * Gives the EtherCAT bus status view a typed ReactiveUserControl base.
 */
using ReactiveUI;

namespace Solsarel.Mint.Workspaces.Status
{
	public class EthercatBusStatusViewBase : ReactiveUserControl<EthercatBusStatusVm>
	{
	}
}
