/*
 * Generic base for machine configuration editors; adds the IMachineConfigVm contract to
 * EditableVmBase and only forwards services.
 */
using System.ComponentModel.DataAnnotations;

using Solsarel.Core.Gui;
using Solsarel.Core;

namespace Solsarel.Cnc.Configuration.Gui
{
#region class MachineEditableVmBase

public class MachineEditableVmBase<T> : EditableVmBase<T>, IMachineConfigVm
{
	public MachineEditableVmBase(EditingVmCommonServices services) : base(services)
	{}
}

#endregion
}
