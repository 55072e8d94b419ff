namespace Solsarel.Core.Units
{
    /// <summary>
    /// The quantity a unit measures. Callers name the same quantity several ways; those names are
    /// aliases of one value (Length, Distance... are Linear; Angle, Rotational... are Angular).
    /// </summary>
    public enum UnitDetailType
    {
        Linear = 0,
        Length = Linear,
        Distance = Linear,
        Dimensional = Linear,
        LinearAxis = Linear,
        Positional = Linear,
        Millimeter = Linear,

        /// <summary>The system linear units a tech repository may hold.</summary>
        System = Linear,

        Angular = 1,
        Angle = Angular,
        AngularDistance = Angular,
        Rotational = Angular,
        Degree = Angular,

        Time = 2,
        Voltage = 3,
        Current = 4,

        /// <summary>Feed rate: length per time.</summary>
        CutSpeed = 5,
    }
}
