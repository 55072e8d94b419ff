/*
 * Immutable pairing of an integer index with a DualUnitPosition offset, both fixed by the
 * constructor.
 */
using System;
using Solsarel.Cnc.Machine.Pose;

namespace Solsarel.Cnc.Machine.Offsets
{
    public class DualUnitIndexedOffset
    {
        public int Index { get; }
        public DualUnitPosition Offset { get; }

        public DualUnitIndexedOffset(int index, DualUnitPosition offset)
        {
            Index = index;
            Offset = offset;
        }
    }
}
