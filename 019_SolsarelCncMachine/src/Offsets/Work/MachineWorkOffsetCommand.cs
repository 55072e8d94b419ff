/*
 * Carries a request to change one work coordinate offset: its index, the axes to set, an optional
 * reference tool and an optional new position, with index and axes checked in the constructor.
 */
using System;
using Solsarel.Cnc.Machine.Pose;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Machine.Offsets.Work
{
    public class MachineWorkOffsetCommand
    {
        public int OffsetIndex { get; }
        public AxisPresenceFlags AxesToSet { get; }
        public int ReferenceTool { get; }
        public UnitizedPosition NewOffset { get; }

        public MachineWorkOffsetCommand(int offsetIndex, AxisPresenceFlags axesToSet, int referenceTool = -1, UnitizedPosition newOffset = null)
        {
            // Index 0 is rejected and the upper bound is exclusive, so with a WorkCoordinates
            // table of length 10 the valid indices are 1 through 9.
            if (offsetIndex < 1 || offsetIndex >= MachineStrings.WorkCoordinates.Length)
            {
                throw new ArgumentOutOfRangeException("offsetIndex");
            }

            OffsetIndex = offsetIndex;

            // A zero flag value selects no axis and throws; referenceTool and newOffset are stored
            // as given, including their defaults of -1 and null.
            if ((int)axesToSet == 0)
            {
                throw new ArgumentOutOfRangeException("axesToSet");
            }

            AxesToSet = axesToSet;
            ReferenceTool = referenceTool;
            NewOffset = newOffset;
        }
    }
}
