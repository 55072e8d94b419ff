namespace Solsarel.Core
{
    /// <summary>An entry that gives a text form of itself for the clipboard.</summary>
    public interface IClipboardTextProvider
    {
        string ClipboardText { get; }
    }
}
