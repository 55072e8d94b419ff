namespace Solsarel.Cnc.Machine.Parking
{
    /// <summary>
    /// A command that moves the machine into the parking position.
    /// </summary>
    public class MachineParkingCommand
    {
        /// <summary>
        /// Holds an axis letter, or "All" to request every real axis.
        /// </summary>
        public string AxisCoordinate { get; }

        /// <summary>
        /// Creates a new parking command.
        /// </summary>
        public MachineParkingCommand(string axisCoordinate)
        {
            AxisCoordinate = axisCoordinate;
        }
    } // class
} // namespace
