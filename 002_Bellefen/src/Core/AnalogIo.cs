namespace Bellefen.Core
{
    /// <summary>
    /// One analog input or output of the motion controller.
    /// </summary>
    public class AnalogIo
    {
        public AnalogIo(int index)
        {
            Index = index;
        }

        public int Index { get; }

        public double Value { get; set; }
    }
}
