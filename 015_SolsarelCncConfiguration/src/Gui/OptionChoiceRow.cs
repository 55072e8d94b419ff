/*
 * Holds one selectable option as a raw value and a display name, both observable, so a bound view
 * updates when either changes.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class OptionChoiceRow : ReactiveObject
    {
        public string Value
        {
            get { return value_; }
            set { this.RaiseAndSetIfChanged(ref value_, value, nameof(Value)); }
        }

        public string DisplayName
        {
            get { return displayName_; }
            set { this.RaiseAndSetIfChanged(ref displayName_, value, nameof(DisplayName)); }
        }

        public OptionChoiceRow()
        {
        }

        public OptionChoiceRow(string value, string displayName)
        {
            // The backing fields are set directly, so construction raises no change notifications.
            value_ = value;
            displayName_ = displayName;
        }

        string value_;
        string displayName_;
    }
}
