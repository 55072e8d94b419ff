/*
 * Supplies display names and tool render profiles for the NC view, adding machine-specific rules
 * on top of a DefaultNcRenderMetadataResolver that answers every case these rules do not cover.
 * Tool names come from the attachment controller. Render profiles are chosen from the attachment's
 * display name: scriber and marker attachments get STL models, and the work-probe attachment is
 * drawn without a model, using a ball radius read from the probe configuration. With no attachment
 * controller, every answer comes from the default resolver. With no probe controller, the work
 * probe is recognised only by its name and drawn with the default radius.
 */
using Solsarel.Cnc.Interp.Gui;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Probing;
using System;
using System.Linq;

namespace Solsarel.Cnc.Machine.Automatic.Gui
{
    public class MachineNcRenderMetadataResolver : INcRenderMetadataResolver
    {
        private readonly AttachmentController attachmentController_;
        private readonly ProbeOffsetController probeController_;
        /// <summary>
        /// Ball radius used when the probe config supplies neither a positive diameter nor a
        /// non-zero Z offset.
        /// </summary>
        private const double DefaultWorkProbeRadiusMm = 4.0;
        private readonly INcRenderMetadataResolver fallback_ = new DefaultNcRenderMetadataResolver();

        public MachineNcRenderMetadataResolver(
            AttachmentController attachmentController,
            ProbeOffsetController probeController = null)
        {
            this.attachmentController_ = attachmentController;
            this.probeController_ = probeController;
        }

        public string GetDisplayName(NcRenderObjectType type, int index)
        {
            // Only Tool objects get machine names, and only when an attachment controller is
            // present. Other types, and setups without an attachment controller, go straight to
            // the default resolver.
            if (type != NcRenderObjectType.Tool || attachmentController_ == null)
            {
                return fallback_.GetDisplayName(type, index);
            }

            // Attachments are matched by Index value. An index with no match passes null to
            // GetDisplayName, and a blank name falls back to the default resolver.
            var attachment = attachmentController_.Attachments.Items.FirstOrDefault(x => x.Index.Value == index);
            var displayName = attachmentController_.GetDisplayName(attachment);
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return displayName;
            }

            return fallback_.GetDisplayName(type, index);
        }

        public string GetToolModelPath(int attachmentNumber, int toolNumber)
        {
            // For a work probe the profile has no model path, so this returns null.
            return GetToolRenderProfile(attachmentNumber, toolNumber).ModelPath;
        }

        public NcToolRenderProfile GetToolRenderProfile(int attachmentNumber, int toolNumber)
        {
            // toolNumber is only passed on to the fallback. The choice here rests on the
            // attachment number and its display name.
            var attachment = attachmentController_?.Attachments.Items.FirstOrDefault(x => x.Index.Value == attachmentNumber);
            var displayName = attachmentController_?.GetDisplayName(attachment);
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                // Checks run in the order scriber, marker, work probe, as case-insensitive
                // substring matches, so a name containing both "scriber" and "marker" gets the
                // scriber model. The work-probe check is reached only for attachments with a
                // non-blank name.
                if (displayName.IndexOf("scriber", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return new NcToolRenderProfile("Resources/scriber.STL", false, 4.0, 0.75, 80.0);
                }

                if (displayName.IndexOf("marker", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return new NcToolRenderProfile("Resources/marker.STL", false, 4.0, 0.75, 80.0);
                }

                if (IsWorkProbeAttachment(attachmentNumber))
                {
                    var ballRadiusMm = GetWorkProbeBallRadiusMm();
                    return new NcToolRenderProfile(
                        null,
                        true,
                        ballRadiusMm,
                        0.75,
                        80.0);
                }
            }

            return fallback_.GetToolRenderProfile(attachmentNumber, toolNumber);
        }

        private bool IsWorkProbeAttachment(int attachmentNumber)
        {
            // A configured work-probe role wins: its attachment number identifies the probe
            // attachment. Without one, a display name containing "work probe" does.
            if (probeController_ != null
                && probeController_.TryGetProbeByRole(Configuration.ProbeRole.WorkProbe, out var toolNumber, out var probeDef)
                && probeDef.AttachmentNumber == attachmentNumber)
            {
                return true;
            }

            var attachment = attachmentController_?.Attachments.Items.FirstOrDefault(x => x.Index.Value == attachmentNumber);
            var displayName = attachmentController_?.GetDisplayName(attachment);
            return displayName != null
                && displayName.IndexOf("work probe", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private double GetWorkProbeBallRadiusMm()
        {
            // The radius comes from the work probe's config: half the diameter if it is positive,
            // else the absolute Z offset if it is non-zero, else the default. A diameter of 0.25
            // in inch units gives 0.125 in, which ToMillimeters turns into 3.175 mm.
            if (probeController_ != null
                && probeController_.TryGetProbeByRole(Configuration.ProbeRole.WorkProbe, out var toolNumber, out _))
            {
                var probeConfigOptional = probeController_.Probes.Lookup(toolNumber);
                if (probeConfigOptional.HasValue)
                {
                    var probeConfig = probeConfigOptional.Value;
                    if (probeConfig.Diameter.Value > 0d)
                    {
                        return ToMillimeters(probeConfig.Diameter.Value / 2d, probeConfig);
                    }

                    var offsetZ = Math.Abs(probeConfig.Offset.Value.Position.Z);
                    if (offsetZ > 0d)
                    {
                        return ToMillimeters(offsetZ, probeConfig);
                    }
                }
            }

            return DefaultWorkProbeRadiusMm;
        }

        private static double ToMillimeters(double value, Solsarel.Cnc.Machine.Probing.ProbeConfig probe)
        {
            // Only an "in" abbreviation (any case) converts, at 25.4 mm per inch. Any other or
            // missing unit leaves the value unchanged.
            var abbreviation = probe?.Offset?.Value?.LinearUnits?.Abbreviation;
            if (!string.Equals(abbreviation, "in", StringComparison.OrdinalIgnoreCase))
            {
                return value;
            }

            return value * 25.4;
        }
    }
}
