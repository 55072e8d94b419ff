/*
 * Pushes every THC global setting onto the matching pin of a PlasmaThcSettingsHalComponent, with
 * one SetValue call per pin and eleven in all. Values flow one way only, from the settings object
 * to the component, and nothing is read back; a null argument fails at the first property access.
 */
using System.Linq.Expressions;
using Solsarel.Cnc.Plasma;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Reactive;
using Solsarel.Core.Translation;
using DynamicData;

namespace Solsarel.Mint.Settings.Gui
{
    public static class SettingsExtensions
    {
        public static void AssignPinsFromSettings(this PlasmaThcSettingsHalComponent component, ThcGlobalSettings settings)
        {
            component.PlasmaDivisor.SetValue(settings.PlasmaDivisor);
            component.CorrectionKp.SetValue(settings.CorrectionKp);
            component.CorrectionKd.SetValue(settings.CorrectionKd);
            component.VelocityTolerance.SetValue(settings.VelocityTolerance);
            component.SamplingVelocityThreshold.SetValue(settings.SamplingVelocityThreshold);
            component.VoltageTolerance.SetValue(settings.VoltageTolerance);
            // EnableSampling is the only pin fed from a differently named property: it takes
            // AutoSampleVoltage.
            component.EnableSampling.SetValue(settings.AutoSampleVoltage);
            component.EnableSoftArcOkay.SetValue(settings.EnableSoftArcOkay);
            component.SoftArcOkayMs.SetValue(settings.SoftArcOkayMs);
            component.SoftArcOkayVoltage.SetValue(settings.SoftArcOkayVoltage);
            component.FlameoutMs.SetValue(settings.FlameoutMs);
        }
    }
}
