namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Surface profile of the material, set through AssignMaterialProfile.
    /// </summary>
    public enum MaterialProfileType
    {
        Flat,
        Wavy,
        Corrugated
    }
}
