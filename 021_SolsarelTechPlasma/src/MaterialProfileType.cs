namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Surface profile of the material, set through AssignMaterialProfile.
    /// </summary>
    public enum MaterialProfileType
    {
        Flat,
        Wavy,
        Corrugated,

        // Read by the plasma Z velocity limit (014): None leaves Z unlimited, LowerLimit limits it
        // to the cut feed. Appended so the values above keep their numbers on the mat-top pin.
        None,
        LowerLimit
    }
}
