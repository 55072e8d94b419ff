/*
 * Immutable request that turns the spindle on or off, carrying the speed to use.
 */
namespace Solsarel.Cnc.Machine.Spindle {
	public class MachineSpindleOverrideCommand {
		public bool SpindleOn { get; }
		public double Speed { get; }
		public MachineSpindleOverrideCommand(bool spindleOn, double speed) {
			this.SpindleOn = spindleOn;
			this.Speed = speed;
		}
	}
}
