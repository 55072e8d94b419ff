/*
 * Builds the probing targets a wizard can offer: a plasma torch target for the probe with the
 * Ohmic role and a work probe target for the WorkProbe role, each added only when the probe
 * controller reports that role with non-negative attachment and tool numbers. Each target copies
 * its machine definition's numbers and turns them into G-code and M-code strings. BuildTargets is
 * called first, and GetDefaultTarget then picks from its result, preferring the work probe.
 */
using System.Collections.Generic;
using static System.FormattableString;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;

namespace Solsarel.Cnc.Cam.Wizards
{
    public sealed class ProbeCycleTarget
    {
        /// <summary>
        /// Default work probe radius in millimetres; GetDefaultWorkProbeRadius converts it to
        /// inches when needed, and BuildTargets doubles it to get a diameter.
        /// </summary>
        private const double DefaultWorkProbeRadiusMm = 4d;

        private ProbeCycleTarget(string displayName, string gcodeFamily, int attachmentNumber, int toolNumber,
                                 int enableMCode, int disableMCode, bool usesWAxis, bool isWorkProbe,
                                 double probeDiameter = 0d, UnitDetail? probeDiameterUnit = null, string? invalidReason = null)
        {
            DisplayName = displayName;
            GcodeFamily = gcodeFamily;
            AttachmentNumber = attachmentNumber;
            ToolNumber = toolNumber;
            EnableMCode = enableMCode;
            DisableMCode = disableMCode;
            UsesWAxis = usesWAxis;
            IsWorkProbe = isWorkProbe;
            ProbeDiameter = probeDiameter;
            ProbeDiameterUnit = probeDiameterUnit;
            // A null reason is stored as an empty string, so InvalidReason is never null.
            InvalidReason = invalidReason ?? string.Empty;
        }

        public string DisplayName { get; }
        public string GcodeFamily { get; }
        public int AttachmentNumber { get; }
        public int ToolNumber { get; }
        public int EnableMCode { get; }
        public int DisableMCode { get; }
        public bool UsesWAxis { get; }
        public bool IsWorkProbe { get; }
        public double ProbeDiameter { get; }
        public UnitDetail? ProbeDiameterUnit { get; }
        public string InvalidReason { get; }

        /// <summary>
        /// Targets that are not work probes are always valid. A work probe is valid only with a
        /// positive diameter, so a work probe whose settings lookup failed (diameter left at 0) is
        /// invalid.
        /// </summary>
        public bool IsValid => !IsWorkProbe || ProbeDiameter > 0d;

        public string ChangeAttachmentCommand => Invariant($"M106 P{AttachmentNumber}");
        public string ToolOffsetCommand => Invariant($"G43 H{ToolNumber}");
        public string EnableProbeCommand => Invariant($"M{EnableMCode}");
        public string DisableProbeCommand => Invariant($"M{DisableMCode}");
        /// <summary>
        /// Strings are formatted with the invariant culture; for example, family "G16" with cycle 3
        /// gives "G16.3".
        /// </summary>
        public string GetProbeCommand(int cycleNumber) => Invariant($"{GcodeFamily}.{cycleNumber}");

        public override string ToString() => DisplayName;

        public static IReadOnlyList<ProbeCycleTarget> BuildTargets(ITranslationProvider translator, ProbeOffsetController probeController)
        {
            var targets = new List<ProbeCycleTarget>();

            // A null controller makes the comparison false, so the target is skipped instead of
            // throwing. A negative attachment or tool number also leaves the target out.
            if (probeController?.TryGetProbeByRole(ProbeRole.Ohmic, out _, out var plasmaTorchMachineDefinition) == true &&
                plasmaTorchMachineDefinition.AttachmentNumber >= 0 &&
                plasmaTorchMachineDefinition.ToolNumber >= 0)
            {
                targets.Add(new ProbeCycleTarget(
                    translator.Translate("Plasma Torch"),
                    "G15",
                    plasmaTorchMachineDefinition.AttachmentNumber,
                    plasmaTorchMachineDefinition.ToolNumber,
                    plasmaTorchMachineDefinition.EnableMCode,
                    plasmaTorchMachineDefinition.DisableMCode,
                    usesWAxis: true,
                    isWorkProbe: false));
            }

            if (probeController?.TryGetProbeByRole(ProbeRole.WorkProbe, out var workProbeIndex, out var workProbeMachineDefinition) == true &&
                workProbeMachineDefinition.AttachmentNumber >= 0 &&
                workProbeMachineDefinition.ToolNumber >= 0)
            {
                double probeDiameter = 0d;
                UnitDetail? probeDiameterUnit = null;
                string invalidReason = string.Empty;
                // Configuration is looked up by the index that the role lookup returned.
                var workProbeConfiguration = probeController.Probes.Lookup(workProbeIndex);
                if (workProbeConfiguration.HasValue)
                {
                    probeDiameter = workProbeConfiguration.Value.Diameter.Value;
                    // The unit comes from the offset's linear units and is null when there is no
                    // offset; a null unit makes the default radius stay in millimetres.
                    probeDiameterUnit = workProbeConfiguration.Value.Offset.Value?.LinearUnits;
                    if (probeDiameter <= 0d)
                    {
                        // A zero or negative configured diameter is replaced by the default: 8 in
                        // millimetres, or 4 / 25.4 × 2 ≈ 0.315 when the unit abbreviation is "in".
                        probeDiameter = GetDefaultWorkProbeRadius(probeDiameterUnit) * 2d;
                    }
                }
                else
                {
                    invalidReason = translator.Translate("Work probe settings unavailable.");
                }

                targets.Add(new ProbeCycleTarget(
                    translator.Translate("Work Probe"),
                    "G16",
                    workProbeMachineDefinition.AttachmentNumber,
                    workProbeMachineDefinition.ToolNumber,
                    workProbeMachineDefinition.EnableMCode,
                    workProbeMachineDefinition.DisableMCode,
                    usesWAxis: false,
                    isWorkProbe: true,
                    probeDiameter: probeDiameter,
                    probeDiameterUnit: probeDiameterUnit,
                    invalidReason: invalidReason));
            }

            // The list may be empty; when both targets exist, the torch comes before the work
            // probe.
            return targets;
        }

        private static double GetDefaultWorkProbeRadius(UnitDetail? unit)
        {
            return unit?.Abbreviation == "in" ? DefaultWorkProbeRadiusMm / 25.4d : DefaultWorkProbeRadiusMm;
        }

        /// <summary>
        /// Returns null for a null or empty list.
        /// </summary>
        public static ProbeCycleTarget? GetDefaultTarget(IReadOnlyList<ProbeCycleTarget> targets)
        {
            if (targets == null || targets.Count == 0)
                return null;

            // The first work probe wins even if it is not first in the list; if there is no work
            // probe, the first entry is returned.
            foreach (var target in targets)
            {
                if (target.IsWorkProbe)
                    return target;
            }

            return targets[0];
        }
    }
}
