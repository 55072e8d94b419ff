namespace Bellefen.Core
{
    /// <summary>
    /// One digital input or output of the motion controller; a change of Value is notified.
    /// </summary>
    public class DigitalIo : NotifierBase
    {
        private bool value_;

        public DigitalIo(int index)
        {
            Index = index;
        }

        public int Index { get; }

        public bool Value
        {
            get => value_;
            set => RaiseAndSetIfChanged(ref value_, value);
        }
    }
}
