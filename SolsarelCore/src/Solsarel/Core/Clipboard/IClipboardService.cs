using System;

namespace Solsarel.Core.Clipboard
{
    /// <summary>
    /// The system clipboard's text: read it, set it, and follow its changes.
    /// </summary>
    public interface IClipboardService
    {
        string ClipboardText { get; }

        IObservable<string> ClipboardTextObs { get; }

        void SetClipboardText(string text);
    }
}
