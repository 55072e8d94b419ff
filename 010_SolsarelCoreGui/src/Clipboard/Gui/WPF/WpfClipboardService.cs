using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Solsarel.Core.Clipboard.Gui.WPF
{
    /// <summary>
    /// The system clipboard's text through WPF. ClipboardTextObs starts with the current text and
    /// follows every change, whether made here or by another program (Windows' clipboard update
    /// message, received by a message-only window of the creating UI thread).
    /// </summary>
    public class WpfClipboardService : IClipboardService, IDisposable
    {
        private const int WmClipboardUpdate = 0x031D;
        private static readonly IntPtr HwndMessage = new IntPtr(-3);

        private readonly BehaviorSubject<string> clipboardText_;
        private readonly HwndSource listener_;

        public WpfClipboardService()
        {
            clipboardText_ = new BehaviorSubject<string>(ReadClipboardText());

            listener_ = new HwndSource(new HwndSourceParameters("WpfClipboardService") { ParentWindow = HwndMessage });
            listener_.AddHook(WndProc);
            AddClipboardFormatListener(listener_.Handle);
        }

        public string ClipboardText => ReadClipboardText();

        public IObservable<string> ClipboardTextObs => clipboardText_.DistinctUntilChanged();

        public void SetClipboardText(string text)
        {
            System.Windows.Clipboard.SetText(text ?? string.Empty);
            clipboardText_.OnNext(ReadClipboardText());
        }

        public void Dispose()
        {
            RemoveClipboardFormatListener(listener_.Handle);
            listener_.Dispose();
            clipboardText_.Dispose();
        }

        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WmClipboardUpdate)
            {
                clipboardText_.OnNext(ReadClipboardText());
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Empty when the clipboard holds no text, or while another program keeps it open.
        /// </summary>
        private static string ReadClipboardText()
        {
            try
            {
                return System.Windows.Clipboard.ContainsText() ? System.Windows.Clipboard.GetText() : string.Empty;
            }
            catch (ExternalException)
            {
                return string.Empty;
            }
        }

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool AddClipboardFormatListener(IntPtr hwnd);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RemoveClipboardFormatListener(IntPtr hwnd);
    }
}
