/*
 * Titled property bound to an INI key, stored in upper case. The title falls back to the
 * upper-cased key. Append writes "KEY=value" lines, formatted with invariant culture.
 */
using System;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;

namespace Solsarel.Cnc.Configuration
{
    public class IniTitledProperty<TValue> : TitledProperty<TValue>
    {
        public string Key { get; }

        public IniTitledProperty(string title, string key, TValue value)
        : base(title != null ? title : key.ToUpperInvariant(), value)
        {
            // A null or empty key throws ArgumentNullException, so Key is never empty after
            // construction.
            Key = !String.IsNullOrEmpty(key) ? key.ToUpperInvariant() : throw new ArgumentNullException("key");
        }

        public string GetIniKeyPrefix()
        {
            return Key + "=";
        }

        public void AppendDefault(StringBuilder sb)
        {
            Append(sb, Value);
        }

        public void Append(StringBuilder sb, TValue value)
        {
            sb.AppendUnixLine(FormattableString.Invariant($"{GetIniKeyPrefix()}{value}"));
        }
    }
}
