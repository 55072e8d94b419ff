/*
 * Non-generic base so XAML views can derive from ReactiveUserControl over the menu view model.
 */
using ReactiveUI;

namespace Solsarel.Mint;

public class MachineHealthToolbarMenuViewBase
	: ReactiveUserControl<MachineHealthToolbarMenuVm>
{ }
