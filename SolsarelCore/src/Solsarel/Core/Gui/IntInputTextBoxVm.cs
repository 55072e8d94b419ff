/*
 * Keeps two states: the committed integer Value and the edited text DisplayValue. Setting Value
 * rewrites the text, but text reaches Value only through TryCommit, which runs on losing focus or
 * on the accept key. TryCommit parses the text with the translator's format provider, checks the
 * range and raises ShowTip, either with a message or with an empty string that clears the tip.
 * CancelEdit rebuilds the text from Value.
 */
using System;
using System.Globalization;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A text box for an integer: the typed text becomes Value only when committed and within
    /// MinValue..MaxValue; otherwise a tip is shown and Value stays.
    /// </summary>
    public class IntInputTextBoxVm : VmBase, INumericTextBox
    {
        private int value_;
        /// <summary>
        /// The defaults span the whole int range, so until limits are set no parsed number is
        /// rejected; changing a limit does not re-check the current Value.
        /// </summary>
        private int minValue_ = int.MinValue;
        private int maxValue_ = int.MaxValue;
        private string displayValue_;
        private bool isReadonly_;
        private bool focused_;

        public IntInputTextBoxVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
            // value_ is still 0 here, so a new box shows 0 in the translator's format.
            displayValue_ = Format(value_);
        }

        public event EventHandler SelectAll;

        public event EventHandler<string> ShowTip;

        public int Value
        {
            get => value_;
            set
            {
                // DisplayValue is rewritten even when Value is unchanged, so setting the same
                // value still discards any typed text.
                this.RaiseAndSetIfChanged(ref value_, value);
                DisplayValue = Format(value_);
            }
        }

        public int MinValue
        {
            get => minValue_;
            set => this.RaiseAndSetIfChanged(ref minValue_, value);
        }

        public int MaxValue
        {
            get => maxValue_;
            set => this.RaiseAndSetIfChanged(ref maxValue_, value);
        }

        public string DisplayValue
        {
            get => displayValue_;
            set => this.RaiseAndSetIfChanged(ref displayValue_, value);
        }

        public bool IsReadonly
        {
            get => isReadonly_;
            set => this.RaiseAndSetIfChanged(ref isReadonly_, value);
        }

        /// <summary>
        /// Gaining focus selects the text; losing it commits the typed text.
        /// </summary>
        public bool Focused
        {
            get => focused_;
            set
            {
                // Returns early so repeated focus notifications neither select the text again nor
                // commit again.
                if (focused_ == value) { return; }
                this.RaiseAndSetIfChanged(ref focused_, value);
                if (value) { SelectAll?.Invoke(this, EventArgs.Empty); }
                else { TryCommit(); }
            }
        }

        public void SetValue(int value)
        {
            Value = value;
        }

        public void AcceptValueKeyPressed()
        {
            TryCommit();
        }

        public void CancelEdit()
        {
            DisplayValue = Format(value_);
            ShowTip?.Invoke(this, string.Empty);
        }

        public bool TryCommit()
        {
            // NumberStyles.Integer allows surrounding white space and a leading sign but no group
            // separators or decimals: " -5 " parses to -5, while "1.5" fails and keeps the old
            // Value.
            if (!int.TryParse(displayValue_, NumberStyles.Integer, Translator.FormatProvider, out var parsed))
            {
                ShowTip?.Invoke(this, Translator.Translate("Not a whole number"));
                return false;
            }

            // Example: with MinValue 0 and MaxValue 10, "12" shows the range tip, Value stays, and
            // "12" remains in the box to be corrected.
            if (parsed < minValue_ || parsed > maxValue_)
            {
                // The two flags mark which bounds are still at the int limits.
                ShowTip?.Invoke(this, NumericTextFormat.RangeTip(Translator, Format(minValue_), Format(maxValue_), minValue_ == int.MinValue, maxValue_ == int.MaxValue));
                return false;
            }

            ShowTip?.Invoke(this, string.Empty);
            // Setting Value also rewrites the text in normal form, e.g. "007" becomes "7".
            Value = parsed;
            DisplayValue = Format(value_);
            return true;
        }

        private string Format(int value) => value.ToString(Translator.FormatProvider);
    }
}
