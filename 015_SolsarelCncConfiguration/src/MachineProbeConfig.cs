/*
 * Generates the probe-mux HAL wiring, the G15/G16 probing remaps and the NGC wrapper files for a
 * machine's probes, from one master probe input plus a list of per-probe configs.
 * AppendHalModuleInstantiate sizes the probe_mux instance, and AppendHalEntry nets the mux output
 * to motion.probe-input, feeds the master input into mux pin 0 and lets each active probe wire
 * itself. GetRemapContributions and GetSystemNcFileContributions both pick the ohmic and work
 * probes through GetActiveProbeByRole, so the remap ngc names and the generated file names come
 * from the same cycle table and prefixes. A custom Newtonsoft converter reads and writes the
 * master input and probe list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Solsarel.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Solsarel.Cnc.Configuration;

[JsonConverter(typeof(MachineProbeConfigJsonConverter))]
public class MachineProbeConfig : IMachineComponentConfig
    , IHalModule
    , IHalEntry
    , IGpioClaimProvider
    , IInterpRemapContributor
    , ISystemNcFileContributor
{
    /// <summary>
    /// HAL instance prefix for every mux pin written here, such as probemux.out and probemux.0.in,
    /// and the name handed to each probe's own HAL entry.
    /// </summary>
    public const string ProbeMuxInstanceName = "probemux";
    /// <summary>
    /// Serves both as the template registry key for the offset file and as the ngc name of the
    /// plain G16 remap, whose generated file is work_probe_offset.ngc.
    /// </summary>
    public const string WorkProbeOffsetKindId = "work_probe_offset";
    public const string ProbeCycleWrapperKindId = "probe_cycle_wrapper";
    private const string WorkProbeOffsetFilename = "work_probe_offset.ngc";

    /// <summary>
    /// Cycle table shared by remaps and wrapper files: each entry yields a G15 and a G16 remap with
    /// its suffix, and one wrapper file per active probe family. Lower-case argspec letters are the
    /// ones the bodies test with EXISTS before use, e.g. .2 falls back to centerline mode 0 when l
    /// is absent. The {w_comp} token inside the call bodies is filled in by
    /// SubstituteProbeCycleWrapper after the body is inserted.
    /// </summary>
    private static readonly IReadOnlyList<ProbeCycleWrapper> ProbeCycleWrappers =
    [
        new ProbeCycleWrapper(".1", "XYREPDZlqh", "probe_rect_tube", "rectangular tube", @"    (Wrapper arguments: X nominal width, Y nominal height, R corner radius, E rotary offset)
    (P rotary axis, D max probe diameter, Z max probe depth)
    (Optional l centerline mode, q work offset 54-59.3, h trusted-size flag)

    O<pcw_rect_has_centerline> if [EXISTS[#<l>]]
        #<centerline_mode>=#<l>
    O<pcw_rect_has_centerline> else
        #<centerline_mode>=0
    O<pcw_rect_has_centerline> endif

    O<pcw_rect_has_work_offset> if [EXISTS[#<q>]]
        #<work_offset_index>=#<q>
    O<pcw_rect_has_work_offset> else
        #<work_offset_index>=#5220
    O<pcw_rect_has_work_offset> endif

    O<pcw_rect_has_trusted_size> if [EXISTS[#<h>]]
        #<trusted_size_probe>=#<h>
    O<pcw_rect_has_trusted_size> else
        #<trusted_size_probe>=0
    O<pcw_rect_has_trusted_size> endif

    O<probe_rect_tube> call [#<X>] [#<Y>] [#<R>] [#<E>] [#<P>] [#<D>] [#<Z>] [#<centerline_mode>] [#<pi>] [{w_comp}] [#<work_offset_index>] [#<trusted_size_probe>]" ),
        new ProbeCycleWrapper(".2", "XPDZlqh", "probe_round_tube", "round tube", @"    (Wrapper arguments: X nominal diameter, P rotary axis, D max probe diameter, Z side probe depth)
    (Optional l centerline mode, q work offset 54-59.3, h work-probe side-depth flag)

    #<probe_angle>=30.0

    O<pcw_round_has_centerline> if [EXISTS[#<l>]]
        #<centerline_mode>=#<l>
    O<pcw_round_has_centerline> else
        #<centerline_mode>=0
    O<pcw_round_has_centerline> endif

    O<pcw_round_has_work_offset> if [EXISTS[#<q>]]
        #<work_offset_index>=#<q>
    O<pcw_round_has_work_offset> else
        #<work_offset_index>=#5220
    O<pcw_round_has_work_offset> endif

    O<pcw_round_has_work_probe_depth> if [EXISTS[#<h>]]
        #<work_probe_depth>=#<h>
    O<pcw_round_has_work_probe_depth> else
        #<work_probe_depth>=0
    O<pcw_round_has_work_probe_depth> endif

    O<probe_round_tube> call [#<X>] [#<P>] [#<D>] [#<Z>] [#<probe_angle>] [#<centerline_mode>] [#<pi>] [{w_comp}] [#<work_offset_index>] [#<work_probe_depth>]" ),
        new ProbeCycleWrapper(".3", "XYREPQD", "probe_struct_angle", "structural angle", @"    O<probe_struct_angle> call [#<X>] [#<Y>] [#<R>] [#<E>] [#<P>] [#<Q>] [#<D>] [#<pi>]"),
        new ProbeCycleWrapper(".4", "XEPLQd", "probe_level_surface", "level surface", @"    (Wrapper arguments: X probe spacing, E rotary offset, P rotary axis)
    (L centerline mode, Q work offset 54-59.3, optional d height tolerance)

    O<pcw_level_has_tolerance> if [EXISTS[#<d>]]
        #<level_tolerance>=#<d>
    O<pcw_level_has_tolerance> else
        #<level_tolerance>=[0.005 * [#<_metric>*25.4 + #<_imperial>]]
    O<pcw_level_has_tolerance> endif

    O<probe_level_surface> call [#<X>] [#<E>] [#<P>] [#<L>] [#<Q>] [#<pi>] [#<level_tolerance>]" ),
        new ProbeCycleWrapper(".7", "xyDREZql", "probe_axis_center", "axis center", @"    (Wrapper arguments: X or Y span, D search distance, R horizontal retract)
    (E Z clearance height, Z probe height, optional q work offset 54-59.3)
    (Optional l 1 means probe/report only)

    #<axis_count>=0
    O<pcw_axis_center_has_x> if [EXISTS[#<x>]]
        #<axis>=1
        #<span>=#<x>
        #<axis_count>=[#<axis_count> + 1]
    O<pcw_axis_center_has_x> endif
    O<pcw_axis_center_has_y> if [EXISTS[#<y>]]
        #<axis>=2
        #<span>=#<y>
        #<axis_count>=[#<axis_count> + 1]
    O<pcw_axis_center_has_y> endif
    O<pcw_axis_center_single_axis> if [#<axis_count> NE 1]
        (ABORT, Axis center probe needs exactly one of X or Y)
    O<pcw_axis_center_single_axis> endif

    O<pcw_axis_center_has_work_offset> if [EXISTS[#<q>]]
        #<work_offset_index>=#<q>
    O<pcw_axis_center_has_work_offset> else
        #<work_offset_index>=#5220
    O<pcw_axis_center_has_work_offset> endif

    #<update_work_offset>=1
    O<pcw_axis_center_has_probe_only> if [EXISTS[#<l>]]
        O<pcw_axis_center_probe_only> if [#<l> EQ 1.0]
            #<update_work_offset>=0
        O<pcw_axis_center_probe_only> endif
    O<pcw_axis_center_has_probe_only> endif

    O<probe_axis_center> call [#<axis>] [#<span>] [#<D>] [#<R>] [#<E>] [#<Z>] [#<pi>] [#<work_offset_index>] [#<update_work_offset>]" ),
        new ProbeCycleWrapper(".8", "xyzijPR", "probe_axis_alignment", "axis alignment", @"    (Wrapper arguments: exactly one of X/Y/Z signed search distance)
    (Exactly one of I/J signed travel step, P point count, R probe retract)

    #<search_axis_count>=0
    O<pcw_axis_alignment_has_x> if [EXISTS[#<x>]]
        #<search_axis>=1
        #<search_distance>=#<x>
        #<search_axis_count>=[#<search_axis_count> + 1]
    O<pcw_axis_alignment_has_x> endif
    O<pcw_axis_alignment_has_y> if [EXISTS[#<y>]]
        #<search_axis>=2
        #<search_distance>=#<y>
        #<search_axis_count>=[#<search_axis_count> + 1]
    O<pcw_axis_alignment_has_y> endif
    O<pcw_axis_alignment_has_z> if [EXISTS[#<z>]]
        #<search_axis>=3
        #<search_distance>=#<z>
        #<search_axis_count>=[#<search_axis_count> + 1]
    O<pcw_axis_alignment_has_z> endif
    O<pcw_axis_alignment_single_search_axis> if [#<search_axis_count> NE 1]
        (ABORT, Axis alignment probe needs exactly one of X, Y, or Z)
    O<pcw_axis_alignment_single_search_axis> endif

    #<travel_axis_count>=0
    O<pcw_axis_alignment_has_i> if [EXISTS[#<i>]]
        #<travel_axis>=1
        #<step_delta>=#<i>
        #<travel_axis_count>=[#<travel_axis_count> + 1]
    O<pcw_axis_alignment_has_i> endif
    O<pcw_axis_alignment_has_j> if [EXISTS[#<j>]]
        #<travel_axis>=2
        #<step_delta>=#<j>
        #<travel_axis_count>=[#<travel_axis_count> + 1]
    O<pcw_axis_alignment_has_j> endif
    O<pcw_axis_alignment_single_travel_axis> if [#<travel_axis_count> NE 1]
        (ABORT, Axis alignment probe needs exactly one of I or J for X/Y travel)
    O<pcw_axis_alignment_single_travel_axis> endif

    O<pcw_axis_alignment_distinct_axes> if [#<search_axis> EQ #<travel_axis>]
        (ABORT, Axis alignment search and travel axes must be different)
    O<pcw_axis_alignment_distinct_axes> endif

    O<probe_axis_alignment> call [#<search_axis>] [#<travel_axis>] [#<search_distance>] [#<step_delta>] [#<P>] [#<R>] [#<pi>]" ),
    ];

    /// <summary>
    /// Immutable description of one probing cycle; RemapCommand is the suffix appended to G15 or
    /// G16, so ".1" gives "G15.1" and "G16.1".
    /// </summary>
    private sealed class ProbeCycleWrapper
    {
        public ProbeCycleWrapper(string remapCommand, string argspec, string cycleName, string cycleTitle, string callBody)
        {
            RemapCommand = remapCommand;
            Argspec = argspec;
            CycleName = cycleName;
            CycleTitle = cycleTitle;
            CallBody = callBody;
        }

        public string RemapCommand { get; }
        public string Argspec { get; }
        public string CycleName { get; }
        public string CycleTitle { get; }
        public string CallBody { get; }
    }

    public string ComponentConfigTitle => "Master Probe";
    public int ComponentOutputPriority => 300;
    public MachineGpioConfig MasterProbeInput { get; }

    /// <summary>
    /// Read-only wrapper over the internal list, so callers cannot add or remove probes after
    /// construction.
    /// </summary>
    public IReadOnlyCollection<MachineGpioProbeConfig> Probes => probes_.AsReadOnly();
    private readonly List<MachineGpioProbeConfig> probes_;

    public MachineProbeConfig(MachineGpioConfig masterProbeInput
        , IEnumerable<MachineGpioProbeConfig>? probes = null)
    {
        MasterProbeInput = masterProbeInput;
        // The incoming sequence is copied into a new list, and a null argument yields an empty
        // list rather than a null field.
        probes_ = probes != null ? probes.ToList() : [];
    }

    /// <summary>
    /// Mux pin 0 takes the master input, plus one pin per configured probe; two probes give
    /// pincount=3. All probes count here, active or not.
    /// </summary>
    private int PinCount => probes_.Count + 1;

    // IHalModule
    public string ModuleName => "probe_mux";
    public string InstancePrefix => ProbeMuxInstanceName;
    public System.Collections.Generic.IEnumerable<MachineHalFunctConfig> Functions
        => [new MachineHalFunctConfig("funct", "servo-thread", 700)];
    /// <summary>
    /// The HAL entry nets the mux output into motion.probe-input, which is why the motion config is
    /// declared as a dependency.
    /// </summary>
    public System.Collections.Generic.IEnumerable<Type> Depends => [ typeof(MachineMotionConfig) ];

    public void AppendHalModuleInstantiate(StringBuilder sb, IEnumerable<ConfigKvp> opts)
    {
        // Options are ignored; with two probes this emits "newinst probe_mux probemux pincount=3".
        sb.AppendUnixLine(FormattableString.Invariant($"newinst {ModuleName} {ProbeMuxInstanceName} pincount={PinCount}"));
    }

    public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
    {
        sb.AppendIniComment("Master Probe (probe-mux aggregator)");
        // Creates the probe-in net from the mux output; gui-probe.global-probe later joins this
        // existing net with AppendHalNetConnection, so this new-net call has to come first.
        HalHelpers.AppendHalNewNetConnection(sb, "probe-in", FormattableString.Invariant($"{ProbeMuxInstanceName}.out"), "motion.probe-input");

        // A GPIO number of zero or below counts as unassigned, as in GetDefaultConfig, and skips
        // all master wiring.
        if (this.MasterProbeInput is not null && this.MasterProbeInput.GpioNum.Value > 0)
        {
            var mpInstanceName = commonComponents.GetGpioInstance(this.MasterProbeInput);
            this.MasterProbeInput.AppendHalConfig(sb, mpInstanceName);
            // The master is netted into mux pin 0 and its enable set only when a GPIO instance was
            // found; AppendHalConfig above is called either way.
            if (mpInstanceName is not null)
            {
                HalHelpers.AppendHalNewNetConnection(sb, FormattableString.Invariant($"{ProbeMuxInstanceName}-master-in")
                    , this.MasterProbeInput.GetHalGpioTag(mpInstanceName)
                    , FormattableString.Invariant($"{ProbeMuxInstanceName}.0.in"));
                sb.AppendUnixLine(FormattableString.Invariant($"setp {ProbeMuxInstanceName}.0.en-in 1"));
            }
        }

        // One filtered list drives both the gui-probe pin declarations and the per-probe HAL
        // entries, so every probe wired below has matching gui pins.
        var activeProbes = this.probes_.Where(p => p.IsActiveForBase(opts)).ToList();

        // The gui-probe component is created only if at least one probe is active for these
        // options; each probe gets a "<name>" input pin and a "<name>-over" output pin.
        if (activeProbes.Count > 0)
        {
            sb.AppendUnixNewLine();
            sb.AppendIniComment("Gui Component - gui-probe (declared from active probes)");
            sb.AppendUnixLine("newcomp gui-probe");
            sb.AppendUnixLine("newpin gui-probe gui-probe.global-probe bit in");
            foreach (var p in activeProbes)
            {
                var read = p.HalSafeName;
                sb.AppendUnixLine(FormattableString.Invariant($"newpin gui-probe gui-probe.{read} bit in"));
                sb.AppendUnixLine(FormattableString.Invariant($"newpin gui-probe gui-probe.{read}-over bit out"));
            }
            sb.AppendUnixLine("ready gui-probe");
            HalHelpers.AppendHalNetConnection(sb, "probe-in", "gui-probe.global-probe");
        }

        // Each active probe appends its own wiring, using the mux instance name for its
        // connection.
        foreach (var p in activeProbes)
        {
            sb.AppendUnixNewLine();
            p.AppendHalEntry(sb, commonComponents, opts, ProbeMuxInstanceName);
        }
    }

    /// <summary>
    /// Master claim uses the same GpioNum &gt; 0 test as AppendHalEntry; probe claims come from
    /// every configured probe, not just the active ones.
    /// </summary>
    public IEnumerable<GpioClaim> GetGpioClaims()
    {
        if (this.MasterProbeInput is not null && this.MasterProbeInput.GpioNum.Value > 0)
        {
            yield return GpioClaim.From(this.MasterProbeInput, "MachineProbeConfig.MasterProbeInput");
        }

        foreach (var p in this.probes_)
        {
            foreach (var c in p.GetGpioClaims())
            {
                yield return c;
            }
        }
    }

    /// <summary>
    /// Per-probe remaps come first for all probes. A single usable ohmic probe then adds G15.1, .2,
    /// .3, .4, .7 and .8 pointing at plasma_&lt;cycle&gt;, and a single usable work probe adds G16
    /// plus the same six G16 suffixes pointing at workprobe_&lt;cycle&gt;; all use modal group 1.
    /// </summary>
    public IEnumerable<MachineRemapConfig> GetRemapContributions(IEnumerable<ConfigKvp> opts)
    {
        foreach (var p in this.probes_)
        {
            foreach (var remap in p.GetRemapContributions(opts))
            {
                yield return remap;
            }
        }

        // A null result means no usable ohmic probe or more than one, and either way no G15 remaps
        // are emitted.
        var ohmicProbe = this.GetActiveProbeByRole(opts, ProbeRole.Ohmic);
        if (ohmicProbe != null)
        {
            foreach (var cycle in ProbeCycleWrappers)
            {
                yield return new MachineRemapConfig(FormattableString.Invariant($"G15{cycle.RemapCommand}"), 1, FormattableString.Invariant($"plasma_{cycle.CycleName}"), cycle.Argspec);
            }
        }

        var workProbe = this.GetActiveProbeByRole(opts, ProbeRole.WorkProbe);
        if (workProbe != null)
        {
            yield return new MachineRemapConfig("G16", 1, WorkProbeOffsetKindId, "xyzRql");
            foreach (var cycle in ProbeCycleWrappers)
            {
                yield return new MachineRemapConfig(FormattableString.Invariant($"G16{cycle.RemapCommand}"), 1, FormattableString.Invariant($"workprobe_{cycle.CycleName}"), cycle.Argspec);
            }
        }
    }

    /// <summary>
    /// Per-probe files are yielded before the null-template check, so they still appear without a
    /// registry; the wrapper files and the offset file need templates. Ohmic wrappers get w_comp 1
    /// and work-probe wrappers get 0.
    /// </summary>
    public IEnumerable<MachineSystemNcFileConfig> GetSystemNcFileContributions(IEnumerable<ConfigKvp> opts, ISystemNcTemplateRegistry? templates)
    {
        foreach (var p in this.probes_)
        {
            foreach (var c in p.GetSystemNcFileContributions(opts, templates))
            {
                yield return c;
            }
        }

        if (templates is null)
        {
            yield break;
        }

        var ohmicProbe = this.GetActiveProbeByRole(opts, ProbeRole.Ohmic);
        if (ohmicProbe != null)
        {
            foreach (var contribution in BuildProbeCycleWrappers(templates, ohmicProbe, "plasma", "Plasma torch", wCompensation: 1))
            {
                yield return contribution;
            }
        }

        var workProbe = this.GetActiveProbeByRole(opts, ProbeRole.WorkProbe);
        if (workProbe == null)
        {
            yield break;
        }

        // The offset file is added only when the registry has a work_probe_offset template; the
        // wrapper files below are built independently of it.
        if (templates.TryGetTemplate(WorkProbeOffsetKindId, out var offsetTemplate))
        {
            yield return new MachineSystemNcFileConfig(
                WorkProbeOffsetFilename,
                overrideBase: false,
                SubstituteWorkProbeOffset(offsetTemplate, workProbe));
        }

        foreach (var contribution in BuildProbeCycleWrappers(templates, workProbe, "workprobe", "Work probe", wCompensation: 0))
        {
            yield return contribution;
        }
    }

    /// <summary>
    /// A probe qualifies when it is active for the options, has the requested role, has an
    /// activation path and has a non-empty HAL name. Take(2) is enough to tell exactly one match
    /// from several without scanning every probe, and any count other than one returns null.
    /// </summary>
    private MachineGpioProbeConfig? GetActiveProbeByRole(IEnumerable<ConfigKvp> opts, ProbeRole role)
    {
        var matching = this.probes_
            .Where(p =>
                p.IsActiveForBase(opts)
                && p.Role.Value == role
                && p.HasActivationPath()
                && !string.IsNullOrEmpty(p.HalSafeName))
            .Take(2)
            .ToList();

        if (matching.Count != 1)
        {
            return null;
        }

        return matching[0];
    }

    /// <summary>
    /// Returns nothing if the wrapper template is missing. Otherwise it yields one file per cycle
    /// named &lt;prefix&gt;_&lt;cycle&gt;.ngc, e.g. plasma_probe_rect_tube.ngc, which matches the
    /// ngc names built in GetRemapContributions.
    /// </summary>
    private static IEnumerable<MachineSystemNcFileConfig> BuildProbeCycleWrappers(
        ISystemNcTemplateRegistry templates,
        MachineGpioProbeConfig probe,
        string filenamePrefix,
        string familyTitle,
        int wCompensation)
    {
        if (templates is null || probe is null)
        {
            yield break;
        }

        if (!templates.TryGetTemplate(ProbeCycleWrapperKindId, out var wrapperTemplate))
        {
            yield break;
        }

        foreach (var cycle in ProbeCycleWrappers)
        {
            var wrapperName = FormattableString.Invariant($"{filenamePrefix}_{cycle.CycleName}");
            yield return new MachineSystemNcFileConfig(
                FormattableString.Invariant($"{wrapperName}.ngc"),
                overrideBase: false,
                SubstituteProbeCycleWrapper(wrapperTemplate, probe, wrapperName, familyTitle, cycle, wCompensation));
        }
    }

    /// <summary>
    /// An empty template or null probe returns the input unchanged. Otherwise it fills the probe
    /// name, index, "&lt;name&gt;-en" enable pin and enable/disable M-codes, all formatted with the
    /// invariant culture.
    /// </summary>
    private static string SubstituteWorkProbeOffset(string templateBody, MachineGpioProbeConfig probe)
    {
        if (string.IsNullOrEmpty(templateBody) || probe == null)
        {
            return templateBody;
        }

        return templateBody
            .Replace("{name}", probe.HalSafeName)
            .Replace("{probe_index}", FormattableString.Invariant($"{probe.ProbeIndex}"))
            .Replace("{enable_hal_pin}", FormattableString.Invariant($"{probe.HalSafeName}-en"))
            .Replace("{enable_mcode}", FormattableString.Invariant($"{probe.EnableMCode}"))
            .Replace("{disable_mcode}", FormattableString.Invariant($"{probe.DisableMCode}"));
    }

    /// <summary>
    /// {call_body} is replaced after the probe tokens and before {w_comp}. Because of that order, a
    /// {w_comp} inside a cycle body is filled, while a {name} or {probe_index} inside a body would
    /// stay literal. Moving {w_comp} ahead of {call_body} would leave {w_comp} unfilled in the
    /// output.
    /// </summary>
    private static string SubstituteProbeCycleWrapper(
        string templateBody,
        MachineGpioProbeConfig probe,
        string wrapperName,
        string familyTitle,
        ProbeCycleWrapper cycle,
        int wCompensation)
    {
        if (string.IsNullOrEmpty(templateBody) || probe == null || cycle == null)
        {
            return templateBody;
        }

        return templateBody
            .Replace("{family_title}", familyTitle)
            .Replace("{cycle_title}", cycle.CycleTitle)
            .Replace("{wrapper_name}", wrapperName)
            .Replace("{name}", probe.HalSafeName)
            .Replace("{probe_index}", FormattableString.Invariant($"{probe.ProbeIndex}"))
            .Replace("{enable_hal_pin}", FormattableString.Invariant($"{probe.HalSafeName}-en"))
            .Replace("{enable_mcode}", FormattableString.Invariant($"{probe.EnableMCode}"))
            .Replace("{disable_mcode}", FormattableString.Invariant($"{probe.DisableMCode}"))
            .Replace("{call_body}", cycle.CallBody)
            .Replace("{w_comp}", FormattableString.Invariant($"{wCompensation}"));
    }

    /// <summary>
    /// GPIO 0 with no probes: the HAL entry writes only the probe-in net, and no GPIO claims,
    /// remaps or wrapper files result.
    /// </summary>
    public static MachineProbeConfig GetDefaultConfig()
    {
        return new MachineProbeConfig(new MachineGpioConfig(0, false, false, string.Empty));
    }
}

public class MachineProbeConfigJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) { return (objectType == typeof(MachineProbeConfig)); }
    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        var jobj = JObject.Load(reader);
        // A missing MasterProbeInput reads as null; the HAL and claim code test for null before
        // using it.
        var input = JsonHelpers.ReadProperty<MachineGpioConfig?>(jobj, "MasterProbeInput", null);
        var probes = JsonHelpers.ReadList<MachineGpioProbeConfig>(jobj, "Probes");
        // The constructor turns a null probe list into an empty one.
        return new MachineProbeConfig(input, probes);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer)
    {
        var config = value as MachineProbeConfig;
        if (config is null) { return; }

        writer.WriteStartObject();
        JsonHelpers.WriteTypeProperty<MachineProbeConfig>(writer, config);
        JsonHelpers.WriteProperty<MachineGpioConfig?>(writer, "MasterProbeInput", config.MasterProbeInput, serializer);
        // The Probes array is written only when there is at least one probe.
        if (config.Probes is not null && config.Probes.Count > 0)
        {
            JsonHelpers.WriteArray(writer, "Probes", config.Probes, serializer);
        }
        writer.WriteEndObject();
    }
}
