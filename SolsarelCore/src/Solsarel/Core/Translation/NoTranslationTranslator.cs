using System;
using System.Globalization;

namespace Solsarel.Core.Translation
{
    /// <summary>
    /// Translator for a culture that has no translation table: texts are returned as given,
    /// numbers and dates are formatted with the culture.
    /// </summary>
    public class NoTranslationTranslator : ITranslationProvider
    {
        public NoTranslationTranslator()
            : this(CultureInfo.InvariantCulture)
        {
        }

        public NoTranslationTranslator(CultureInfo culture)
        {
            Culture = culture ?? throw new ArgumentNullException(nameof(culture));
        }

        public CultureInfo Culture { get; }

        public IFormatProvider FormatProvider => Culture;

        public string Translate(string text) => text;
    }
}
