namespace Bellefen.Core
{
    /// <summary>
    /// The limit-switch state word of one axis.
    /// </summary>
    public class LimitIo
    {
        public LimitIo(int index)
        {
            Index = index;
        }

        public int Index { get; }

        public int Value { get; set; }
    }
}
