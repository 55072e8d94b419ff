namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Asks the keyboard handler to lock (or unlock) the machine keys for the given object, e.g.
    /// while a text box of that object has focus.
    /// </summary>
    public class LockKeysCommand
    {
        public LockKeysCommand(object lockingObject, bool lockKeys)
        {
            LockingObject = lockingObject;
            LockKeys = lockKeys;
        }

        public object LockingObject { get; }

        public bool LockKeys { get; }
    }
}
