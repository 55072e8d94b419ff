using ReactiveUI;

namespace Solsarel.Cnc.Machine.Pose.Gui
{
    /// <summary>
    /// View model for a single row of digital readout.
    /// </summary>
    /// <seealso cref="ReactiveUI.ReactiveObject" />
    public class DigitalReadoutRowVm : ReactiveObject
    {
        /// <summary>
        /// Gets the index of axis.
        /// </summary>
        /// <value>
        /// The index.
        /// </value>
        public int Index { get; }

        /// <summary>
        /// Gets the name of the axis.
        /// </summary>
        /// <value>
        /// The name of the axis.
        /// </value>
        public string AxisName { get; }

        /// <summary>
        /// Backing field for the <seealso cref="Units" />
        /// property.
        /// </summary>
        private string units_;

        /// <summary>
        /// Gets the units displayed against each axis.
        /// </summary>
        public string Units
        {
            get => units_;
            set => this.RaiseAndSetIfChanged(ref units_, value);
        }

        /// <summary>
        /// Backing field for the <seealso cref="AxisPosition" />
        /// property.
        /// </summary>
        private string axisPosition_;

        /// <summary>
        /// Gets the position of an axis
        /// </summary>
        public string AxisPosition
        {
            get => axisPosition_;
            set => this.RaiseAndSetIfChanged(ref axisPosition_, value);
        }

        /// <summary>
        /// Index and AxisName are fixed at construction; only Units and AxisPosition change
        /// afterwards.
        /// </summary>
        public DigitalReadoutRowVm(int index, string axisName)
        {
            Index = index;
            AxisName = axisName;
        }
    } // class
} // namespace
