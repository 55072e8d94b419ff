using System;

namespace Solsarel.Core.Translation
{
    /// <summary>
    /// Translates user-facing strings and gives the culture's number and date format.
    /// </summary>
    public interface ITranslationProvider
    {
        IFormatProvider FormatProvider { get; }

        string Translate(string text);
    }
}
