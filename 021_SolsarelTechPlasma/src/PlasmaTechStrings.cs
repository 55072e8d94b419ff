/*
 * Collects the fixed English captions used as titles and labels for plasma technology settings.
 * Because these are const strings, their values are compiled into every assembly that references
 * them, so changing one requires rebuilding those callers.
 */
namespace Solsarel.Tech.Plasma
{
    public static class PlasmaTechStrings
    {
        public const string SummaryTitle = "Summary";
        public const string CutSettingTitle = "Cut Settings";
        public const string CutSettingOverrideTitle = "Override Settings";

        public const string KerfWidthTitle = "Kerf";
        public const string PierceHeightTitle = "Pierce Height";
        public const string PierceDelayTitle = "Pierce Delay";
        public const string CutHeightTitle = "Cut Height";

        public const string CutFeedTitle = "Cut Feed";

        public const string RapidHeightTitle = "Rapid Height";
        public const string FastProbeHeightTitle = "Fast Probe Height";

        public const string VoltageTitle = "Voltage";
        public const string CurrentTitle = "Current";
        /// <summary>
        /// These two captions include a trailing colon, unlike the other titles.
        /// </summary>
        public const string PierceCountTitle = "Pierce Count:";
        public const string ArcTimerTitle = "Arc Timer:";

        public const string MaterialTypeTitle = "Material";
        public const string MaterialThicknessTitle = "Thickness";
        public const string ConsumableSelectionTitle = "Consumables";

        public const string TechTableTitle = "Technology";
        public const string ConsumableGroupTitle = "Group";

        public const string PlasmaGasTitle = "Plasma Gas";
        public const string ShieldGasTitle = "Shield Gas";
        /// <summary>
        /// The bare words Plasma and Shield, separate from the gas and pressure titles that contain
        /// them.
        /// </summary>
        public const string Plasma = "Plasma";
        public const string Shield = "Shield";
        public const string PlasmaPressureTitle = "Plasma Pressure";
        public const string ShieldPressureTitle = "Shield Pressure";
        public const string QualityTitle = "Quality";
        public const string CustomQuality = "Custom";
        public const string ProcessTitle = "Process";
    }
}
