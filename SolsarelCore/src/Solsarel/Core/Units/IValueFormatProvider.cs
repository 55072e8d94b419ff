namespace Solsarel.Core.Units
{
    /// <summary>Gives the display format for values of a kind (e.g. of a unit).</summary>
    public interface IValueFormatProvider<in T>
    {
        ValueFormat GetValueFormat(T kind);
    }
}
