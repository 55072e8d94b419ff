namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A value with the text shown for it (a radio button, a list entry).
    /// </summary>
    public interface IDisplayableValue
    {
        string DisplayValue { get; }
    }
}
