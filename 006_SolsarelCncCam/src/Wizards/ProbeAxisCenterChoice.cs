/*
 * Holds an immutable pair of a display label and an axis word, both set once in the constructor.
 */
namespace Solsarel.Cnc.Cam.Wizards
{
    public sealed class ProbeAxisCenterChoice
    {
        public ProbeAxisCenterChoice(string displayName, string axisWord)
        {
            DisplayName = displayName;
            AxisWord = axisWord;
        }

        public string DisplayName { get; }

        public string AxisWord { get; }

        /// <summary>
        /// Returns the label, so formatting the object shows it instead of the type name.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }
    }
}
