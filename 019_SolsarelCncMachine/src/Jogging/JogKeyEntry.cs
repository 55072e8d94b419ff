namespace Solsarel.Cnc.Machine.Jogging
{
    /// <summary>
    /// The keys that jog one axis: the key code that jogs it positive and the one that jogs it
    /// negative.
    /// </summary>
    public class JogKeyEntry
    {
        public int AxisIndex { get; set; }

        public int PositiveKeyCode { get; set; }

        public int NegativeKeyCode { get; set; }
    }
}
