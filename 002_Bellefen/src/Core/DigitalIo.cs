namespace Bellefen.Core
{
    /// <summary>
    /// One digital input or output of the motion controller.
    /// </summary>
    public class DigitalIo
    {
        public DigitalIo(int index)
        {
            Index = index;
        }

        public int Index { get; }

        public bool Value { get; set; }
    }
}
