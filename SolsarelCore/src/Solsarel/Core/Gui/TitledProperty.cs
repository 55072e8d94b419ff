namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A model value with the title its editor shows.
    /// </summary>
    public class TitledProperty<T>
    {
        public TitledProperty(string title, T value)
        {
            Title = title;
            Value = value;
        }

        public string Title { get; }

        public T Value { get; }

        public override string ToString() => $"{Title}: {Value}";
    }
}
