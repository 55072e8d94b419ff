/*
 * Describes one GPIO-driven probe slot and turns it into generated machine files: HAL wiring under
 * a shared mux instance, INI remaps of its enable and disable M-codes, and the NC subroutines
 * those remaps call. All settings are fixed at construction. The HasArmPath,
 * HasSeparateActuationPath and HasActivationPath checks decide which outputs exist, so
 * AppendHalEntry, GetRemapContributions and GetSystemNcFileContributions agree on whether
 * activation is wired. The variant fields gate only the remap and NC-file output, through
 * IsActiveForBase, and AsResolvedActiveProbe produces a copy with them cleared. GPIO ownership is
 * reported separately through GetGpioClaims, and JSON goes through
 * MachineGpioProbeConfigJsonConverter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration
{
    /// <summary>
    /// Serialized only through MachineGpioProbeConfigJsonConverter, so a new setting needs a
    /// constructor parameter plus matching read and write code in that converter.
    /// </summary>
    [JsonConverter(typeof(MachineGpioProbeConfigJsonConverter))]
    public class MachineGpioProbeConfig : IMachineComponentConfig,
                                          IVariantTaggable, IOptionTaggable, IComponentOverlayIdentity,
                                          IGpioClaimProvider, IAllowMultipleInstances,
                                          IInterpRemapContributor, ISystemNcFileContributor
    {
        public string ComponentConfigTitle { get { return "GPIO Probe"; } }
        public int ComponentOutputPriority { get { return 300; } }

        /// <summary>
        /// Sentinel for the probe slot, M-code and digital output fields when they are not set; the
        /// JSON writer omits any field holding it, and the reader uses it as the fallback when the
        /// field is absent.
        /// </summary>
        public const int UnsetIndex  = -1;
        public const string ProbeOnKindId  = "probe_on";
        public const string ProbeOffKindId = "probe_off";

        // Default time (seconds) we G04-dwell between arming and actuating the probe in a [name]_probe_on
        // gcode macro, to allow air / mechanism to settle into the deployed position. Persisted on
        // MachineGpioProbeConfig as ActivationDwellSeconds; null-fall-back here covers older configs.
        public const double DefaultActivationDwellSeconds = 0.15;

        /// <summary>
        /// Any of the three GPIOs may be null or unconfigured (number 0 and no instance override);
        /// GpioConfigured treats both cases alike.
        /// </summary>
        public MachineGpioConfig ProbeInputGpio { get; }
        public MachineGpioConfig ProbeActivateGpio { get; }
        public MachineGpioConfig OverrideGpio { get; }

        public string HalName { get; }
        public string DisplayName { get; }
        public int ProbeIndex { get; }

        /// <summary>
        /// The M-codes count as set only when positive, while the two digital output indexes count
        /// as set from 0 upward; see HasArmPath and HasSeparateActuationPath.
        /// </summary>
        public int EnableMCode { get; }
        public int DisableMCode { get; }
        /// <summary>
        /// DigitalOutputIndex is the motion digital output that drives the mux en-in pin and that
        /// M64/M65 switch in the generated bodies; ActuateDigitalOutputIndex is a second output
        /// used only for a separate actuator.
        /// </summary>
        public int DigitalOutputIndex { get; }
        public int ActuateDigitalOutputIndex { get; }

        public TitledProperty<ProbeRole> Role { get; }
        public TitledProperty<MachineDeviceOutputEmergencyPolicy> ActivationEmergencyPolicy { get; }
        public TitledProperty<bool> ActivationManualOverrideEnabled { get; }

        // Activation dwell, in seconds. Inserted as a G04 P<seconds> call in the generated
        // probe_on / probe_off bodies to give the actuator time to settle.
        public TitledProperty<double> ActivationDwellSeconds { get; }

        /// <summary>
        /// Filled once by the constructor with blank entries removed; the public view wraps it
        /// read-only.
        /// </summary>
        private readonly List<string> contributedCycles_;

        // Configurable list of cycles contributed by this probe; empty by default.
        public IReadOnlyList<string> ContributedCycles { get { return contributedCycles_.AsReadOnly(); } }

        // Variant selection. The probe is active when the option named by OptionGroup
        // has the value OptionValue. Empty OptionGroup = always active.
        public TitledProperty<string> OptionGroupProp { get; }
        public TitledProperty<string> OptionValueProp { get; }

        public string OptionGroup { get { return OptionGroupProp.Value; } }
        public string OptionValue { get { return OptionValueProp.Value; } }

        /// <summary>
        /// Every parameter except the two main GPIOs has a default matching an unset field. The
        /// JSON reader and GetDefaultConfig pass the same defaults, so an omitted setting means the
        /// same thing everywhere. No argument is validated, and the GPIO configs are stored by
        /// reference.
        /// </summary>
        public MachineGpioProbeConfig(MachineGpioConfig probeInputGpio,
                                      MachineGpioConfig probeActivateGpio,
                                      MachineGpioConfig overrideGpio = null,
                                      string halName = null,
                                      string displayName = null,
                                      int probeIndex = UnsetIndex,
                                      int enableMCode = UnsetIndex,
                                      int disableMCode = UnsetIndex,
                                      int digitalOutputIndex = UnsetIndex,
                                      int actuateDigitalOutputIndex = UnsetIndex,
                                      IEnumerable<string> contributedCycles = null,
                                      string optionGroup = null,
                                      string optionValue = null,
                                      ProbeRole role = ProbeRole.None,
                                      MachineDeviceOutputEmergencyPolicy activationEmergencyPolicy = MachineDeviceOutputEmergencyPolicy.Direct,
                                      bool activationManualOverrideEnabled = false,
                                      double activationDwellSeconds = DefaultActivationDwellSeconds)
        {
            ProbeInputGpio = probeInputGpio;
            ProbeActivateGpio = probeActivateGpio;
            OverrideGpio = overrideGpio;
            HalName = halName;
            DisplayName = displayName;
            ProbeIndex = probeIndex;
            EnableMCode = enableMCode;
            DisableMCode = disableMCode;
            DigitalOutputIndex = digitalOutputIndex;
            ActuateDigitalOutputIndex = actuateDigitalOutputIndex;
            Role = new TitledProperty<ProbeRole>("Probe Role", role);
            ActivationEmergencyPolicy = new TitledProperty<MachineDeviceOutputEmergencyPolicy>("Activation Emergency Policy", activationEmergencyPolicy);
            ActivationManualOverrideEnabled = new TitledProperty<bool>("Activation Manual Override Enabled", activationManualOverrideEnabled);
            ActivationDwellSeconds = new TitledProperty<double>("Activation Dwell Seconds", activationDwellSeconds);
            // A null sequence becomes an empty list, and null or whitespace-only entries are
            // dropped; for example { "a", " ", null } keeps only "a".
            contributedCycles_ = contributedCycles != null ? contributedCycles.Where(c => !string.IsNullOrWhiteSpace(c)).ToList() : new List<string>();
            OptionGroupProp = new TitledProperty<string>("Option Group", optionGroup);
            OptionValueProp = new TitledProperty<string>("Option Value", optionValue);
        }

        /// <summary>
        /// Normalized name used in HAL net names, remap targets and NC filenames. For HalName "
        /// Tool_Setter A" it trims to "Tool_Setter A", lowercases to "tool_setter a", then turns
        /// the space and underscore into hyphens, giving "tool-setter-a". A null or blank name
        /// gives an empty string, which makes both the remap and the NC-file contributions emit
        /// nothing.
        /// </summary>
        public string HalSafeName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(HalName))
                    return string.Empty;

                return HalName.Trim().ToLowerInvariant().Replace(' ', '-').Replace('_', '-');
            }
        }

        /// <summary>
        /// True only when the full activation contract is present: both M-codes AND
        /// the digital output index that drives the mux enable.
        /// </summary>
        public bool HasArmPath()
        {
            // The M-codes must be positive, so both UnsetIndex and 0 fail, while output index 0 is
            // accepted. For example, M-codes 150 and 151 with output 0 pass, but M-codes 0 and 151
            // do not.
            return (EnableMCode > 0) && (DisableMCode > 0) && (DigitalOutputIndex >= 0);
        }

        /// <summary>True when the probe uses a dedicated actuator output in addition to the arm output.</summary>
        public bool HasSeparateActuationPath()
        {
            // Requires both a non-negative ActuateDigitalOutputIndex and a configured
            // ProbeActivateGpio; an actuate index alone is not enough.
            return ActuateDigitalOutputIndex >= 0 && GpioConfigured(ProbeActivateGpio);
        }

        /// <summary>True when activation requests should drive a probe actuation HAL path (arm + actuate).</summary>
        public bool HasActivationPath()
        {
            // HasSeparateActuationPath itself requires a configured ProbeActivateGpio, so this
            // reduces to HasArmPath plus a configured ProbeActivateGpio. The separate path only
            // changes which output drives the actuator.
            return HasArmPath() && (HasSeparateActuationPath() || GpioConfigured(ProbeActivateGpio));
        }

        private static bool GpioConfigured(MachineGpioConfig g)
        {
            // A GPIO counts as configured when it is non-null and has either a positive number or
            // a non-blank instance override. The defaults (number 0, empty override) therefore
            // count as unconfigured.
            return g != null && (g.GpioNum.Value > 0 || !string.IsNullOrWhiteSpace(g.GpioInstanceOverride.Value));
        }

        /// <summary>
        /// Returns true if this probe is active given the subsystem's OptionVariants.
        /// Empty OptionGroup short-circuits to true.
        /// </summary>
        public bool IsActiveForBase(IEnumerable<ConfigKvp> opts)
        {
            if (string.IsNullOrEmpty(OptionGroup))
                return true;
            // Only the first option whose key matches OptionGroup under CompareLowerNoWhitespace
            // is checked. A null opts, a missing key or an empty OptionValue all give false.
            // Values match ignoring case, so OptionValue "Touch" is active for an entry valued
            // "TOUCH".
            var kvp = opts?.FirstOrDefault(k => k.Key.CompareLowerNoWhitespace(OptionGroup));
            return kvp != null && !string.IsNullOrEmpty(OptionValue) &&
                   string.Equals(kvp.Value, OptionValue, StringComparison.OrdinalIgnoreCase);
        }

        // identified by type + optionGroup + optionValue
        public IEnumerable<object> GetOverlayIdentity() { return new object[] { typeof(MachineGpioProbeConfig), OptionGroup, OptionValue }; }

        /// <summary>Active probe row with variant fields cleared.</summary>
        public MachineGpioProbeConfig AsResolvedActiveProbe()
        {
            // Builds a new instance from the current values with OptionGroup and OptionValue null.
            // IsActiveForBase on the result is therefore always true, and its overlay identity no
            // longer carries the variant. The GPIO configs are shared with this instance; the
            // cycles list is filtered again into a fresh list by the constructor.
            return new MachineGpioProbeConfig(
                ProbeInputGpio,
                ProbeActivateGpio,
                OverrideGpio,
                HalName,
                DisplayName,
                ProbeIndex,
                EnableMCode,
                DisableMCode,
                DigitalOutputIndex,
                ActuateDigitalOutputIndex,
                ContributedCycles,
                optionGroup: null,
                optionValue: null,
                role: Role.Value,
                activationEmergencyPolicy: ActivationEmergencyPolicy.Value,
                activationManualOverrideEnabled: ActivationManualOverrideEnabled.Value,
                activationDwellSeconds: ActivationDwellSeconds.Value);
        }

        /// <summary>
        /// Lazy iterator that yields up to three claims, one per configured GPIO, in input,
        /// activate, override order. Each claim is labelled with the class and property name, such
        /// as "MachineGpioProbeConfig.ProbeInputGpio".
        /// </summary>
        public IEnumerable<GpioClaim> GetGpioClaims()
        {
            // Skip unconfigured gpios (0 AND empty instance override).
            if (GpioConfigured(ProbeInputGpio))
                yield return GpioClaim.From(ProbeInputGpio, nameof(MachineGpioProbeConfig) + "." + nameof(ProbeInputGpio));

            if (GpioConfigured(ProbeActivateGpio))
                yield return GpioClaim.From(ProbeActivateGpio, nameof(MachineGpioProbeConfig) + "." + nameof(ProbeActivateGpio));

            if (GpioConfigured(OverrideGpio))
                yield return GpioClaim.From(OverrideGpio, nameof(MachineGpioProbeConfig) + "." + nameof(OverrideGpio));
        }

        /// <summary>
        /// Mux-shaped emission. One slot per probe row under <paramref name="muxInstance"/>.
        /// Pin shape under that instance: <c>Pn.in</c>, <c>Pn.en-in</c>, <c>Pn.en</c>,
        /// <c>Pn.en-override</c>, <c>Pn.tripped</c>.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts, string muxInstance)
        {
            // Computed once because every net name below is prefixed with it. Slot pins are
            // addressed as <muxInstance>.<ProbeIndex>.<pin>, so mux instance "probe_mux" with slot
            // 2 gives probe_mux.2.in.
            string safeHal = HalSafeName;

            sb.AppendIniComment(FormattableString.Invariant($"GPIO Probe '{HalName}' (slot {ProbeIndex})"));

            // ---- Pn.in: probe input gpio.
            if (GpioConfigured(ProbeInputGpio))
            {
                // Here and for the activate and override GPIOs below, the GPIO's own HAL
                // configuration is appended even when no instance is found, but the net to the mux
                // is made only when GetGpioInstance returns one.
                var inGpio = commonComponents.GetGpioInstance(ProbeInputGpio);
                ProbeInputGpio.AppendHalConfig(sb, inGpio);

                if (inGpio != null)
                {
                    HalHelpers.AppendHalNewNetConnection(sb,
                        FormattableString.Invariant($"{safeHal}-in"),
                        ProbeInputGpio.GetHalGpioTag(inGpio),
                        FormattableString.Invariant($"{muxInstance}.{ProbeIndex}.in"));
                }
            }

            // ---- Pn.en-in + Pn.en: driven from the motion digital output when the probe
            //      has an activation path.
            if (HasActivationPath())
            {
                // The arm output is formatted with two digits, so DigitalOutputIndex 3 reads
                // motion.digital-out-03 and 12 reads motion.digital-out-12.
                HalHelpers.AppendHalNewNetConnection(sb,
                    FormattableString.Invariant($"{safeHal}-en-in"),
                    FormattableString.Invariant($"motion.digital-out-{DigitalOutputIndex:D2}"),
                    FormattableString.Invariant($"{muxInstance}.{ProbeIndex}.en-in"));

                // Declares a net on the slot's en pin with no second pin. Without a separate
                // actuation path, the actuator below is fed from this same pin.
                HalHelpers.AppendHalNewNetConnection(sb,
                    FormattableString.Invariant($"{safeHal}-en"),
                    FormattableString.Invariant($"{muxInstance}.{ProbeIndex}.en"),
                    null);

                if (GpioConfigured(ProbeActivateGpio))
                {
                    var actGpio = commonComponents.GetGpioInstance(ProbeActivateGpio);
                    ProbeActivateGpio.AppendHalConfig(sb, actGpio);

                    if (actGpio != null)
                    {
                        // With a separate path, the actuator follows its own motion output, which
                        // lets the probe_on body deploy it while the arm output is off; otherwise
                        // it follows the mux en pin.
                        var actuationInput = HasSeparateActuationPath()
                            ? FormattableString.Invariant($"motion.digital-out-{ActuateDigitalOutputIndex:D2}")
                            : FormattableString.Invariant($"{muxInstance}.{ProbeIndex}.en");

                        // The actuator channel starts false and carries the configured emergency
                        // policy and manual override flag; its name comes from
                        // DeviceOutputHal.GetProbeActuationChannelName.
                        DeviceOutputHal.AppendDeviceOutput(sb,
                            DeviceOutputHal.GetProbeActuationChannelName(this),
                            actuationInput,
                            ProbeActivateGpio.GetHalGpioTag(actGpio),
                            ActivationEmergencyPolicy.Value,
                            commonComponents.DeviceOutputs,
                            commandValidNet: null,
                            initialValue: false,
                            manualOverrideEnabled: ActivationManualOverrideEnabled.Value);
                    }
                }
            }
            else
            {
                // No probe activation path — enable input stays tied high.
                HalHelpers.AppendStaticHalPinSetting(sb, FormattableString.Invariant($"{muxInstance}.{ProbeIndex}.en-in"), "1");
            }

            // ---- Pn.en-override: driven from the GUI override pin and, if configured, the override gpio.
            HalHelpers.AppendHalNewNetConnection(sb,
                FormattableString.Invariant($"{safeHal}-over"),
                FormattableString.Invariant($"gui-probe.{safeHal}-over"),
                FormattableString.Invariant($"{muxInstance}.{ProbeIndex}.en-override"));

            // Only a positive GpioNum wires the override GPIO here, whereas GetGpioClaims also
            // claims an override GPIO identified solely by its instance override.
            if (OverrideGpio != null && OverrideGpio.GpioNum.Value > 0)
            {
                var ovrGpio = commonComponents.GetGpioInstance(OverrideGpio);
                OverrideGpio.AppendHalConfig(sb, ovrGpio);

                if (ovrGpio != null)
                {
                    // Reuses the "-over" net name declared just above, so the override GPIO joins
                    // the GUI override pin on the same net; this call must stay after that
                    // declaration.
                    HalHelpers.AppendHalNetConnection(sb,
                        FormattableString.Invariant($"{safeHal}-over"),
                        OverrideGpio.GetHalGpioTag(ovrGpio));
                }
            }

            // ---- Pn.tripped: per-probe named HAL pin.
            HalHelpers.AppendHalNewNetConnection(sb,
                safeHal,
                FormattableString.Invariant($"{muxInstance}.{ProbeIndex}.tripped"),
                FormattableString.Invariant($"gui-probe.{safeHal}"));
        }

        /// <summary>
        /// Two remap fragments — <c>M&lt;enable&gt;</c> to <c>[name]_probe_on</c> and
        /// <c>M&lt;disable&gt;</c> to <c>[name]_probe_off</c>.
        /// </summary>
        public IEnumerable<MachineRemapConfig> GetRemapContributions(IEnumerable<ConfigKvp> opts)
        {
            // Emits nothing for an inactive variant, an incomplete activation path or an empty
            // HalSafeName. For example, EnableMCode 150, DisableMCode 151 and name "tool-setter"
            // give M150 to tool-setter_probe_on and M151 to tool-setter_probe_off. These match the
            // .ngc filenames from GetSystemNcFileContributions.
            if (!IsActiveForBase(opts) || !HasActivationPath() || string.IsNullOrEmpty(HalSafeName))
                yield break;

            yield return new MachineRemapConfig(
                FormattableString.Invariant($"M{EnableMCode}"),
                10,
                FormattableString.Invariant($"{HalSafeName}_probe_on"),
                string.Empty);

            yield return new MachineRemapConfig(
                FormattableString.Invariant($"M{DisableMCode}"),
                10,
                FormattableString.Invariant($"{HalSafeName}_probe_off"),
                string.Empty);
        }

        /// <summary>
        /// Per-probe <c>[name]_probe_on.ngc</c> and <c>[name]_probe_off.ngc</c>
        /// contributions. Pulls bodies from <paramref name="templates"/>
        /// and substitutes per-probe placeholders.
        /// </summary>
        public IEnumerable<MachineSystemNcFileConfig> GetSystemNcFileContributions(IEnumerable<ConfigKvp> opts, ISystemNcTemplateRegistry templates)
        {
            // Uses the same guards as GetRemapContributions, plus a null templates registry.
            if (!IsActiveForBase(opts) || !HasActivationPath() || string.IsNullOrEmpty(HalSafeName) || templates == null)
                yield break;

            string probeOnBody;
            // Each template kind is looked up independently, so a missing probe_off template still
            // yields the probe_on file.
            if (templates.TryGetTemplate(ProbeOnKindId, out probeOnBody))
            {
                yield return new MachineSystemNcFileConfig(
                    filename:       FormattableString.Invariant($"{HalSafeName}_probe_on.ngc"),
                    overrideBase:   false,
                    fileContents:   Substitute(probeOnBody));
            }

            string probeOffBody;
            if (templates.TryGetTemplate(ProbeOffKindId, out probeOffBody))
            {
                yield return new MachineSystemNcFileConfig(
                    filename:       FormattableString.Invariant($"{HalSafeName}_probe_off.ngc"),
                    overrideBase:   false,
                    fileContents:   Substitute(probeOffBody));
            }
        }

        private string Substitute(string templateBody)
        {
            if (string.IsNullOrEmpty(templateBody))
                return templateBody;

            // Placeholders are replaced in order, with the generated bodies inserted last, so any
            // {name} text inside them would not be expanded. A null or empty template is returned
            // unchanged.
            return templateBody
                .Replace("{name}", HalSafeName)
                .Replace("{digital_output_index}", FormattableString.Invariant($"{DigitalOutputIndex}"))
                .Replace("{probe_on_body}", BuildProbeOnBody())
                .Replace("{probe_off_body}", BuildProbeOffBody());
        }

        private string BuildProbeOnBody()
        {
            // Without a separate actuator, one output both deploys and arms the probe. For output
            // 2 and dwell 0.15, the body is M64 P2, G04 P0.15, M66 E0 L0. Each line is indented
            // four spaces, lines are joined with CRLF, and the last line has no line ending.
            if (!HasSeparateActuationPath())
            {
                return string.Concat(
                      $"    M64 P{DigitalOutputIndex} (Activate and arm probe)\r\n"
                    + $"    G04 P{FormatActivationDwellSeconds()} (Dwell for actuator settle)\r\n"
                    + "    M66 E0 L0 (Queue-buster: sync before returning to caller)");
            }

            // The arm output is dropped first, then the actuator output turns on, the dwell runs
            // and motion syncs; only then is the probe armed. With arm output 2 and actuator
            // output 3, the body is M65 P2, M64 P3, G04 P0.15, M66 E0 L0, M64 P2, M66 E0 L0.
            return string.Concat(
                  $"    M65 P{DigitalOutputIndex} (Disarm probe during actuator settle)\r\n"
                + $"    M64 P{ActuateDigitalOutputIndex} (Deploy probe actuator)\r\n"
                + $"    G04 P{FormatActivationDwellSeconds()} (Dwell for actuator settle)\r\n"
                + "    M66 E0 L0 (Queue-buster: sync actuator state)\r\n"
                + $"    M64 P{DigitalOutputIndex} (Arm probe)\r\n"
                + "    M66 E0 L0 (Queue-buster: sync before returning to caller)");
        }

        private string BuildProbeOffBody()
        {
            // Without a separate actuator, a single M65 clears the shared output, followed by the
            // dwell and sync.
            if (!HasSeparateActuationPath())
            {
                return string.Concat(
                      $"    M65 P{DigitalOutputIndex} (Deactivate probe)\r\n"
                    + $"    G04 P{FormatActivationDwellSeconds()} (Dwell for actuator settle)\r\n"
                    + "    M66 E0 L0 (Queue-buster: sync before returning to caller)");
            }

            // Disarms before retracting, which reverses the on body; with outputs 2 and 3 the body
            // is M65 P2, M65 P3, G04 P0.15, M66 E0 L0.
            return string.Concat(
                  $"    M65 P{DigitalOutputIndex} (Disarm probe before retract)\r\n"
                + $"    M65 P{ActuateDigitalOutputIndex} (Retract probe actuator)\r\n"
                + $"    G04 P{FormatActivationDwellSeconds()} (Dwell for actuator settle)\r\n"
                + "    M66 E0 L0 (Queue-buster: sync before returning to caller)");
        }

        private string FormatActivationDwellSeconds()
        {
            // Invariant culture with up to three decimals and no trailing zeros: 0.15 gives
            // "0.15", 1.0 gives "1", 0.12345 gives "0.123", and 0.0004 rounds to "0".
            return FormattableString.Invariant($"{ActivationDwellSeconds.Value:0.###}");
        }

        public static MachineGpioProbeConfig GetDefaultConfig()
        {
            // Both GPIOs have number 0 and an empty override, so neither is configured and none is
            // claimed. With every index unset, HasArmPath is false, and no remap or NC file is
            // generated.
            return new MachineGpioProbeConfig(
                new MachineGpioConfig(0, false, false, string.Empty),
                new MachineGpioConfig(0, true, false, string.Empty),
                null,
                null,
                null,
                UnsetIndex,
                UnsetIndex,
                UnsetIndex,
                UnsetIndex,
                UnsetIndex,
                null,
                null,
                null,
                ProbeRole.None,
                MachineDeviceOutputEmergencyPolicy.Direct,
                activationManualOverrideEnabled: false,
                activationDwellSeconds: DefaultActivationDwellSeconds);
        }
    }
}
