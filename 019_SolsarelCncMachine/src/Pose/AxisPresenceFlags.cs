using System;

namespace Solsarel.Cnc.Machine.Pose
{
    /// <summary>
    /// One bit for each axis, so sets of axes combine with OR; for example X and Z give 5.
    /// </summary>
    [Flags]
    public enum AxisPresenceFlags
    {
        None = 0,
        X = 1,
        Y = 2,
        Z = 4,
        A = 8,
        B = 16,
        C = 32,
        U = 64,
        V = 128,
        W = 256
    }
}
