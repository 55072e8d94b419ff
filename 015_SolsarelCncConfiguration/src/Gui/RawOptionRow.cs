/*
 * Holds one option as an observable key and value pair, so a bound grid reflects any edit to
 * either.
 */
using ReactiveUI;

namespace Solsarel.Cnc.Configuration.Gui
{
    public class RawOptionRow : ReactiveObject
    {
        public string Key
        {
            get { return key_; }
            set { this.RaiseAndSetIfChanged(ref key_, value, nameof(Key)); }
        }

        public string Value
        {
            get { return value_; }
            set { this.RaiseAndSetIfChanged(ref value_, value, nameof(Value)); }
        }

        public RawOptionRow()
        {
        }

        public RawOptionRow(string key, string value)
        {
            // The backing fields are set directly, so no change notification fires during
            // construction.
            key_ = key;
            value_ = value;
        }

        string key_;
        string value_;
    }
}
