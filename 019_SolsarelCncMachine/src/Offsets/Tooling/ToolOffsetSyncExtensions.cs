/*
 * Converts a ToolOffset to an InterpToolOffset, passing the diameter's bare value without its unit
 * and zeros for the last three arguments; null maps to null.
 */
using Solsarel.Core.Units;
using Solsarel.Cnc.Machine.Offsets;
using Solsarel.Cnc.Interp;

namespace Solsarel.Cnc.Machine.Offsets.Tooling
{
    public static class ToolOffsetSyncExtensions
    {
        public static InterpToolOffset GetInterpOffset(this ToolOffset to)
        {
            if (to == null) return null;
            return new InterpToolOffset(to.Index, to.Offset, to.Pocket, to.Diameter.Value,
                to.Description, 0, 0, 0);
        }
    }
}
