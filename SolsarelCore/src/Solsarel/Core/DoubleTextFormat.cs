namespace Solsarel.Core
{
    /// <summary>Precisions for showing doubles in text boxes.</summary>
    public static class DoubleTextFormat
    {
        /// <summary>
        /// Decimals kept when a value is shown for programming (format "0.0###########"): up to
        /// 12, so an edited value is written back without loss.
        /// </summary>
        public const int PROGR_SIG_FIGS_MIN_LEN = 12;
    }
}
