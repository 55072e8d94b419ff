namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A value of T with its display text.
    /// </summary>
    public class DisplayableProxy<T> : IDisplayableValue
    {
        public DisplayableProxy(T value, string displayValue)
        {
            Value = value;
            DisplayValue = displayValue;
        }

        public T Value { get; }

        public string DisplayValue { get; }

        public override string ToString() => DisplayValue;
    }
}
