namespace Solsarel.Cnc.Interp
{
    using Solsarel.Core.Numeric;
    using Solsarel.Core.Units;

    /// <summary>
    /// The modal state of the interpreted machine where interpretation stands, and what the
    /// program did so far (plasma pierces).
    /// </summary>
    public class NcMachineState
    {
        /// <summary>
        /// Position in the active work coordinates and program units.
        /// </summary>
        public Position Position { get; set; }

        public UnitDetail LinearUnits { get; set; }

        public GCode MotionMode { get; set; } = GCode.G80;

        public NcInterpPlane Plane { get; set; } = NcInterpPlane.XY;

        public bool AbsoluteDistance { get; set; } = true;

        public bool AbsoluteArcDistance { get; set; }

        public GCode FeedMode { get; set; } = GCode.G94;

        public double FeedRate { get; set; }

        public double SpindleSpeed { get; set; }

        /// <summary>
        /// Active work coordinate system: 1 is G54, 9 is G59.3.
        /// </summary>
        public int OriginIndex { get; set; } = 1;

        public int ToolNumber { get; set; }

        public int SelectedToolNumber { get; set; }

        /// <summary>
        /// Tool whose length offset is applied (G43), or -1 when none is (G49).
        /// </summary>
        public int ToolLengthOffsetIndex { get; set; } = -1;

        public int AttachmentNumber { get; set; }

        public bool TiltKinematicsEnabled { get; set; }

        public bool TorchOn { get; set; }

        public bool ProgramHasPlasma { get; set; }

        public int PlasmaPierceCount { get; set; }
    }
}
