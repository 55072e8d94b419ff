/*
 * Holds a primary target and an optional secondary target, set once at construction and read back
 * through the getters.
 */
using System.Diagnostics;

internal struct ReferencePair
{
    /// <summary>
    /// Both fields are hidden from debugger views.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly PrimaryTarget primary;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly SecondaryTarget secondary;

    public ReferencePair(PrimaryTarget primaryTarget, SecondaryTarget secondaryTarget)
    {
        primary = primaryTarget;
        secondary = secondaryTarget;
    }

    /// <summary>
    /// Leaves the secondary unset, so GetSecondary returns null for pairs built this way.
    /// </summary>
    public ReferencePair(PrimaryTarget primaryTarget)
        : this(primaryTarget, null)
    {
    }

    public PrimaryTarget GetPrimary()
    {
        return primary;
    }

    public SecondaryTarget GetSecondary()
    {
        return secondary;
    }
}
