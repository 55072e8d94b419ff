using System;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// What a numeric text box view binds: the typed text, focus, read-only state, the events
    /// that select the text and show a tip, and the keys that accept or cancel the edit.
    /// </summary>
    public interface INumericTextBox
    {
        string DisplayValue { get; set; }

        bool Focused { get; set; }

        bool IsReadonly { get; set; }

        event EventHandler SelectAll;

        event EventHandler<string> ShowTip;

        void AcceptValueKeyPressed();

        void CancelEdit();

        bool TryCommit();
    }
}
