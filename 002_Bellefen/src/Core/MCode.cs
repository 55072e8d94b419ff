using System.Globalization;

namespace Bellefen.Core
{
    /// <summary>
    /// An active M code; a negative value marks an empty slot.
    /// </summary>
    public class MCode
    {
        public MCode(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public string StringValue => Value < 0 ? string.Empty : "M" + Value.ToString(CultureInfo.InvariantCulture);
    }
}
