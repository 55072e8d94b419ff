/*
 * StringBuilder helpers that write INI "KEY=value" lines from IniTitledProperty values. Booleans
 * are written as YES/NO or 1/0, doubles in invariant culture, and strings in double quotes.
 * Comment lines get a "# " prefix.
 */
using Solsarel.Core;
using System;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Text;

namespace Solsarel.Cnc.Configuration
{
    public static class IniExtensions
    {
        /// <summary>
        /// These fields hold the literal texts that the boolean writers emit.
        /// </summary>
        public static string UISTR_YES = "YES".ToUpperInvariant();
        public static string UISTR_NO = "NO".ToUpperInvariant();
        public static string UISTR_ZERO = "0".ToUpperInvariant();
        public static string UISTR_ONE = "1".ToUpperInvariant();

        public static void AppendBoolYesNo(this IniTitledProperty<bool> ini, StringBuilder sb)
        {
            string vs = ini.Value ? UISTR_YES : UISTR_NO;
            sb.AppendUnixLine($"{ini.GetIniKeyPrefix()}{vs}");
        }

        public static void AppendBoolZeroOne(this IniTitledProperty<bool> ini, StringBuilder sb)
        {
            string vs = ini.Value ? UISTR_ONE : UISTR_ZERO;
            sb.AppendUnixLine($"{ini.GetIniKeyPrefix()}{vs}");
        }

        public static void AppendIniComment(this StringBuilder sb, string comment)
        {
            sb.Append("# ");
            sb.AppendUnixLine(comment);
        }

        public static void AppendDouble(this IniTitledProperty<double> ini, StringBuilder sb)
        {
            // The format always keeps at least one decimal place and up to 16 fractional digits,
            // with invariant culture. So 2 becomes "2.0" and 0.125 becomes "0.125".
            sb.AppendUnixLine($"{ini.GetIniKeyPrefix()}{ini.Value.ToString("0.0##############", CultureInfo.InvariantCulture)}");
        }

        public static void AppendQuotedString(this IniTitledProperty<string> ini, StringBuilder sb)
        {
            // The value is wrapped in double quotes as it stands, so "abc" is written as
            // KEY="abc".
            sb.AppendUnixLine(FormattableString.Invariant($"{ini.GetIniKeyPrefix()}\"{ini.Value}\""));
        }

    }
}
