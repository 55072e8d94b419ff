using System;
using System.Globalization;
using ReactiveUI;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// A text box for a double. The typed text (DisplayValue) becomes Value only when it is
    /// committed (Return, focus lost, TryCommit) and parses within MinValue..MaxValue; otherwise
    /// a tip is shown and Value stays. Value is shown in the format set by SetValueFormat.
    /// </summary>
    public class DoubleTextBoxVm : VmBase, INumericTextBox
    {
        private double value_;
        private double minValue_ = double.MinValue;
        private double maxValue_ = double.MaxValue;
        private string displayValue_;
        private bool isReadonly_;
        private bool focused_;
        private string valueFormat_ = "0.####";
        private int precision_ = 4;

        public DoubleTextBoxVm(ISchedulerProvider schedulerProvider, ITranslationProvider translator)
            : base(schedulerProvider, translator)
        {
            displayValue_ = Format(value_);
        }

        public event EventHandler SelectAll;

        public event EventHandler<string> ShowTip;

        public double Value
        {
            get => value_;
            set
            {
                this.RaiseAndSetIfChanged(ref value_, value);
                DisplayValue = Format(value_);
            }
        }

        public double MinValue
        {
            get => minValue_;
            set => this.RaiseAndSetIfChanged(ref minValue_, value);
        }

        public double MaxValue
        {
            get => maxValue_;
            set => this.RaiseAndSetIfChanged(ref maxValue_, value);
        }

        public string DisplayValue
        {
            get => displayValue_;
            set
            {
                this.RaiseAndSetIfChanged(ref displayValue_, value);
                this.RaisePropertyChanged(nameof(CanCommit));
                this.RaisePropertyChanged(nameof(HasValueChange));
            }
        }

        /// <summary>
        /// The typed text parses to a number within MinValue..MaxValue.
        /// </summary>
        public bool CanCommit => TryParse(displayValue_, out var parsed) && parsed >= minValue_ && parsed <= maxValue_;

        /// <summary>
        /// The typed text differs from the shown Value.
        /// </summary>
        public bool HasValueChange => !string.Equals(displayValue_?.Trim(), Format(value_), StringComparison.Ordinal);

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
                if (focused_ == value) { return; }
                this.RaiseAndSetIfChanged(ref focused_, value);
                if (value) { SelectAll?.Invoke(this, EventArgs.Empty); }
                else { TryCommit(); }
            }
        }

        public string DisplayFormat => valueFormat_;

        public int Precision => precision_;

        /// <summary>
        /// 10 to the power of the shown precision: values closer than its inverse (the smallest
        /// difference the display shows) count as equal (see IsEqual).
        /// </summary>
        public double ScaledVariance => Math.Pow(10, precision_);

        public void SetValue(double value)
        {
            Value = value;
        }

        public void SetValueFormat(string format, int precision)
        {
            valueFormat_ = format;
            precision_ = precision;
            DisplayValue = Format(value_);
            this.RaisePropertyChanged(nameof(DisplayFormat));
            this.RaisePropertyChanged(nameof(ScaledVariance));
        }

        public void SetValueFormat(string format)
        {
            SetValueFormat(format, NumericTextFormat.PrecisionOf(format));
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
            if (!TryParse(displayValue_, out var parsed))
            {
                ShowTip?.Invoke(this, Translator.Translate("Not a number"));
                return false;
            }

            if (parsed < minValue_ || parsed > maxValue_)
            {
                ShowTip?.Invoke(this, NumericTextFormat.RangeTip(Translator, Format(minValue_), Format(maxValue_), minValue_ == double.MinValue, maxValue_ == double.MaxValue));
                return false;
            }

            ShowTip?.Invoke(this, string.Empty);
            Value = parsed;
            DisplayValue = Format(value_);
            return true;
        }

        private string Format(double value) => value.ToString(valueFormat_, Translator.FormatProvider);

        private bool TryParse(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float | NumberStyles.AllowThousands, Translator.FormatProvider, out value);
    }
}
