using System;
using Solsarel.Core.Translation;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Shared helpers of the numeric text boxes: the precision a format string shows and the
    /// out-of-range tip.
    /// </summary>
    internal static class NumericTextFormat
    {
        /// <summary>
        /// "F2" or "N3" give their number; "0.0###" counts the digits after the point.
        /// </summary>
        public static int PrecisionOf(string format)
        {
            if (string.IsNullOrEmpty(format)) { return 0; }
            if (format.Length > 1 && char.IsLetter(format[0]) && int.TryParse(format.Substring(1), out var digits))
            {
                return digits;
            }

            int point = format.IndexOf('.');
            if (point < 0) { return 0; }
            int count = 0;
            for (int i = point + 1; i < format.Length && (format[i] == '0' || format[i] == '#'); i++) { count++; }
            return count;
        }

        public static string RangeTip(ITranslationProvider translator, string min, string max, bool noMin, bool noMax)
        {
            if (noMin) { return translator.Translate("Maximum") + " " + max; }
            if (noMax) { return translator.Translate("Minimum") + " " + min; }
            return translator.Translate("Range") + " " + min + " - " + max;
        }
    }
}
