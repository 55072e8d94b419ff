/*
 * Holds the instance name, axis index and pin-backed settings outputs for one position-dependent
 * output. Only the name is checked for null, and the other members are assigned after
 * construction.
 */
using System;

namespace Solsarel.Cnc.Machine.Io
{
	public class MachinePositionDependentOutputHalWrapper
	{
		public string InstanceName { get; }

		public int AxisIndex { get; set; }

		public IMachineOutput<double> Center { get; set; }
		public IMachineOutput<double> PositiveOffset { get; set; }
		public IMachineOutput<double> NegativeOffset { get; set; }

		public IMachineOutput<int> ForceValue { get; set; }
		public IMachineOutput<bool> UserForce { get; set; }

		public MachinePositionDependentOutputHalWrapper(string instanceName)
		{
			InstanceName = instanceName ?? throw new ArgumentNullException(nameof(instanceName));
		}
	}
}
