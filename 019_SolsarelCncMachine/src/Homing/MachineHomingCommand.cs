/*
 * Holds an immutable request to home one axis by index; if no timeout is given, it defaults to
 * 2000 ms.
 */
namespace Solsarel.Cnc.Machine.Homing
{
	public class MachineHomingCommand
	{
		public int AxisIndex { get; }
		public bool Home { get; }
		public int TimeoutMs { get; }

		public MachineHomingCommand(int axisIndex, bool home, int timeoutMs = 2000)
		{
			this.AxisIndex = axisIndex;
			this.Home = home;
			this.TimeoutMs = timeoutMs;
		}
	}
}
