/*
 * Holds the fixed display text for the plasma cutting features: toolbar group and button titles
 * with their tooltips, file dialog titles and filter, field labels for material, cut, gas and
 * torch height control settings, and the icon names shown for on and off states. Every member is a
 * public const string in one static class, so there is no state and no call order to respect.
 * Because C# inlines const values into each assembly that compiles against them, a changed value
 * only reaches other assemblies once they are rebuilt.
 */
using System;

namespace Solsarel.Cnc.Plasma {
    public static class PlasmaStrings {
        public const string PlasmaTechToolbarGroup = "Plasma Tech Repository";
        /// <summary>
        /// Each toolbar action comes as a Title plus a TooltipDetail pair, and all of them sit
        /// under the toolbar group name above.
        /// </summary>
        public const string PlasmaTechTitleNew = "New";
        public const string PlasmaTechTooltipDetailNew = "Create a new plasma tech repository";
        public const string PlasmaTechTitleOpen = "Open";
        public const string PlasmaTechTooltipDetailOpen = "Open a plasma tech repository";
        public const string PlasmaTechTitleSave = "Save";
        public const string PlasmaTechTooltipDetailSave = "Save plasma tech repository";
        public const string PlasmaTechTitleSaveAs = "Save As";
        public const string PlasmaTechTooltipDetailSaveAs = "Save plasma tech repository under a new name";
        public const string PlasmaTechTitleConvert = "Convert";
        public const string PlasmaTechTooltipDetailConvert = "Convert plasma tech repository to new format";
        public const string PlasmaTechTitleExportToSheetcam = "Export Tool Files";
        public const string PlasmaTechTooltipDetailExportToSheetcam = "Export technical data to Sheetcam tool file format";
        public const string PlasmaTechTitleSelectPlasma = "Select Plasma";
        public const string PlasmaTechTooltipDetailSelectPlasma = "Select the plasma unit attached to the machine";

        /// <summary>
        /// Uses the file dialog filter syntax of alternating description and pattern segments split
        /// by '|'. It holds two pairs: the repository extension first, then all files. An odd
        /// segment count would break that pairing.
        /// </summary>
        public const string PlasmaTechFileFilter = "JDPTR Files (*.jdptr) | *.jdptr|All Files (*.*)|*.*";
        public const string PlasmaWorkspaceSaveDialogTitle = "Save plasma repository...";
        public const string PlasmaWorkspaceOpenDialogTitle = "Open plasma repository...";

        public const string PlasmaMaterialSelectionTitle = "Material";
        public const string PlasmaCutSettingTitle = "Cut Settings";
        public const string PlasmaPierceHeightTitle = "Pierce Height";
        /// <summary>
        /// Only some labels name their unit in brackets (seconds, volts, amps). The height and feed
        /// labels carry no unit.
        /// </summary>
        public const string PlasmaPierceDelayTitle = "Pierce Delay (s)";
        public const string PlasmaCutHeightTitle = "Cut Height";
        public const string PlasmaCutFeedTitle = "Cut Feed";
        public const string PlasmaRapidHeightTitle = "Rapid Height";
        public const string PlasmaFastProbeHeightTitle = "Fast Probe Height";
        public const string PlasmaVoltageTitle = "Voltage (V)";
        public const string PlasmaCurrentTitle = "Current (A)";
        /// <summary>
        /// These titles carry their own trailing colon, as do the torch voltage and applied offset
        /// titles further down. None of the other titles here do.
        /// </summary>
        public const string PlasmaPierceCountTitle = "Pierce Count:";
        public const string PlasmaArcTimerTitle = "Arc Timer:";

        public const string PlasmaMaterialTypeTitle = "Type";
        public const string PlasmaMaterialThicknessTitle = "Thickness";
        public const string PlasmaProfileTitle = "Profile";
        public const string PlasmaConsumableSelectionTitle = "Consumables";
        public const string PlasmaConsumableGroupTitle = "Group";

        public const string PlasmaGasTitle = "Plasma Gas";
        public const string PlasmaShieldGasTitle = "Shield Gas";
        public const string Plasma = "Plasma";
        public const string Shield = "Shield";
        public const string PlasmaPlasmaPressure = "Plasma Pressure";
        public const string PlasmaShieldPressure = "Shield Pressure";
        public const string PlasmaClearStatsButtonTitle = "Clear Statistics";

        public const string PlasmaQualityTitle = "Quality";
        public const string PlasmaCustomQuality = "Custom";
        public const string PlasmaProcessTitle = "Process";

        public const string PlasmaThcTitle = "Torch Height Control";
        public const string PlasmaTorchTitle = "Torch Control";
        public const string PlasmaTorchOnTitle = "Torch On";
        public const string PlasmaArcOkayTitle = "Arc OK";

        public const string PlasmaForceTorchOnTitle = "Force Torch On";
        /// <summary>
        /// Each toggle has an active and inactive icon kind pair. The dry run pair is the reverse
        /// of force torch on: Flash marks force torch on as active but dry run as inactive.
        /// </summary>
        public const string PlasmaForceTorchOnActiveIconKind = "Flash";
        public const string PlasmaForceTorchOnInactiveIconKind = "FlashOutline";

        public const string PlasmaDryRunTitle = "Dry Run";
        public const string DryRunActiveIconKind = "FlashOff";
        public const string DryRunInactiveIconKind = "Flash";

        public const string PlasmaTorchDutyCycleTitle = "Duty Cycle (10 minutes)";

        public const string PlasmaThcActiveTitle = "Active";
        public const string PlasmaThcEnabledTitle = "Enabled";
        public const string PlasmaThcLockoutTitle = "Lockout";
        /// <summary>
        /// For lockout, the Available names mean the lockout is off (Unlocked) and the Active names
        /// mean it is on (Locked). The matching icons are LockOpen and Lock below.
        /// </summary>
        public const string PlasmaThcLockoutAvailableTitle = "Unlocked";
        public const string PlasmaThcLockoutActiveTitle = "Locked";
        public const string PlasmaThcLockoutAvailableTooltip = "THC lockout off";
        public const string PlasmaThcLockoutActiveTooltip = "THC locked out";
        public const string LockoutActiveIconKind = "Lock";
        public const string LockoutInactiveIconKind = "LockOpen";
        public const string PlasmaThcEdgeLockTitle = "Edge";

        public const string PlasmaThcSettingsTitle = "Automatic Torch Height Control";
        public const string PlasmaThcGlobalSettingsTitle = "Global Settings";
        public const string PlasmaThcMaxVTitle = "Maximum Velocity";
        public const string PlasmaThcCorrectionKpTitle = "Correction Kp";
        public const string PlasmaThcCorrectionKdTitle = "Correction Kd";
        public const string PlasmaThcHasArcOkTitle = "Has Arc OK";
        public const string PlasmaThcDivisorTitle = "Divisor";
        public const string PlasmaThcVoltageToleranceTitle = "Voltage Tolerance";
        public const string PlasmaThcVelocityToleranceTitle = "Velocity Tolerance";

        /// <summary>
        /// Icon names for a boolean torch input: the filled circle stands for true and the outline
        /// for false.
        /// </summary>
        public const string TorchInputsFalseIcon = "CheckboxBlankCircleOutline";
        public const string TorchInputsTrueIcon = "CheckboxBlankCircle";

        public const string PlasmaTorchVoltageTitle = "Voltage:";
        public const string PlasmaActiveZOffsetTitle = "Applied Offset:";

        /// <summary>
        /// Label for the incompatible case. It is the only string in the class framed with equals
        /// signs, which sets it apart from ordinary names when shown among them.
        /// </summary>
        public const string Incompatible = "== Incompatible ==";
    }
}
