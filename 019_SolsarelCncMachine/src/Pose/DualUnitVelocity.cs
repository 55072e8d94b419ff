namespace Solsarel.Cnc.Machine.Pose
{
    /// <summary>
    /// One velocity given twice: in machine units and in the interpreter's (program) units.
    /// </summary>
    public class DualUnitVelocity
    {
        public double MachineVelocity { get; }

        public double InterpVelocity { get; }

        public DualUnitVelocity(double machineVelocity, double interpVelocity)
        {
            MachineVelocity = machineVelocity;
            InterpVelocity = interpVelocity;
        }
    }
}
