using System;
using ReactiveUI;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Command;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Offsets.Tooling
{
    /// <summary>
    /// A command which modifies a tool table offset.
    /// </summary>
    /// <remarks>
    /// Each field is changed in order of position, diameter, then description. 
    /// Set arguments to null to take no action for a given argument type
    /// </remarks>
    public class MachineToolOffsetCommand
    {
        /// <summary>
        /// Construct a ToolOffsetCommand
        /// </summary>
        public MachineToolOffsetCommand(int toolIndex, AxisPresenceFlags axesToSet, bool syncToControl, UnitizedPosition referencePosition = null, UnitizedPosition newOffset = null, int? pocket = null, UnitizedValue<double> diameter = null, string description = null)
        {
            if (toolIndex < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(toolIndex));
            }

            // Pocket and the positions are not counted here, so a command that changes only the
            // pocket or a position must still set axes, a diameter or a description.
            if (axesToSet == AxisPresenceFlags.None && diameter == null && description == null)
            {
                throw new ArgumentException("At least one parameter must be changed in MachineToolOffsetCommand");
            }

            this.ToolIndex = toolIndex;
            this.ReferencePosition = referencePosition;
            this.AxesToSet = axesToSet;
            this.NewOffset = newOffset;
            this.Pocket = pocket;
            this.Diameter = diameter;
            this.Description = description;
            this.SynchronizeToControl = syncToControl;
        }

        /// <summary>
        /// Gets tool index to be changed
        /// </summary>
        public int ToolIndex { get; }

        /// <summary>
        /// Gets the axes to set or AxesFlags.None for current only
        /// </summary>
        public AxisPresenceFlags AxesToSet { get; }

        /// <summary>
        /// Gets the reference position to set, or null for current only
        /// </summary>
        public UnitizedPosition ReferencePosition { get; }

        /// <summary>
        /// Gets the new offset to set, or null for current only
        /// </summary>
        public UnitizedPosition NewOffset { get; }

        /// <summary>
        /// Gets the pocket number (or 1-based index if not changed), or null for current only
        /// </summary>
        public int? Pocket { get; }

        /// <summary>
        /// Gets the diameter to set, or null for current only
        /// </summary>
        public UnitizedValue<double> Diameter { get; }

        /// <summary>
        /// Gets the description to set, or null for current only
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// Gets whether or not to synchronize to the control
        /// </summary>
        public bool SynchronizeToControl { get; }
    }
}
