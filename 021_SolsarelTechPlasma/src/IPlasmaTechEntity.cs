namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Marks the objects of a plasma technology database (entities, their repositories and
    /// descriptions), so editing view models can hold and compare them without knowing the type.
    /// </summary>
    public interface IPlasmaTechEntity
    {
    }
}
