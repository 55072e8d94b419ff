using Solsarel.Core.Numeric;

namespace Solsarel.Cnc.Machine.Pose
{
    /// <summary>
    /// One position given twice: in the machine's units and in the interpreter's (program) units,
    /// with the axes that are active on the machine.
    /// </summary>
    public class DualUnitPosition
    {
        public AxisPresenceFlags ActiveAxes { get; }

        public Position MachinePosition { get; }

        public Position InterpPosition { get; }

        public DualUnitPosition(AxisPresenceFlags activeAxes, Position machinePosition, Position interpPosition)
        {
            ActiveAxes = activeAxes;
            MachinePosition = machinePosition ?? new Position();
            InterpPosition = interpPosition ?? new Position();
        }

        /// <summary>
        /// Subtracts both positions axis by axis, e.g. an offset from an absolute position; the
        /// active axes are those of the left side.
        /// </summary>
        public static DualUnitPosition operator -(DualUnitPosition a, DualUnitPosition b)
        {
            return new DualUnitPosition(a.ActiveAxes, a.MachinePosition - b.MachinePosition, a.InterpPosition - b.InterpPosition);
        }
    }
}
