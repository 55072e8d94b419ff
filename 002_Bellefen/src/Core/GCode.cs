using System.Globalization;

namespace Bellefen.Core
{
    /// <summary>
    /// An active G code as the interpreter reports it: ten times the code number, so 541 is
    /// G54.1; a negative value marks an empty slot.
    /// </summary>
    public class GCode
    {
        public GCode(int value)
        {
            Value = value;
        }

        public int Value { get; }

        public string StringValue => Format("G", Value);

        internal static string Format(string letter, int tenths)
        {
            if (tenths < 0)
                return string.Empty;
            var text = letter + (tenths / 10).ToString(CultureInfo.InvariantCulture);
            return tenths % 10 == 0 ? text : text + "." + (tenths % 10).ToString(CultureInfo.InvariantCulture);
        }
    }
}
