namespace Solsarel.Core.Units
{
    /// <summary>Maps another library's unit value (e.g. the controller's unit enums) to a unit.</summary>
    public interface IUnitDetailConverter<in T>
    {
        UnitDetail GetUnitDetail(T value);
    }
}
