/*
 * Holds the settings of the trajectory planner shadow and renders them as INI lines, a HAL ring
 * declaration, motion module arguments, flash-configurable keys and a per-run shell launcher.
 * AppendIniData resolves each numeric setting by looking for an override in the option list under
 * "tp_shadow_" plus the lower-cased INI key, falls back to the stored value, and throws
 * ArgumentException for unparsable, non-finite or out-of-range values. GetFlashConfigurableKeys
 * publishes exactly those prefixed keys, so flash names and override lookup stay in step.
 * OverlayOnBase merges this instance over a base one field by field, and the JSON converter reads
 * and writes the same fields with the constructor's defaults. TraceFile takes part in JSON and
 * overlays only; it is not written to the INI or offered as a flash key.
 */
namespace Solsarel.Cnc.Configuration
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;
    using Solsarel.Core;
    using Solsarel.Core.Gui;
    using Newtonsoft.Json;

    /// <summary>
    /// Settings object for the shadow; the constructor stores values without checking them, and
    /// range checks happen only when AppendIniData resolves the effective values.
    /// </summary>
    [JsonConverter(typeof(MachineTpShadowConfigJsonConverter))]
    public sealed class MachineTpShadowConfig : IniSection, IMachineComponentConfig, IKeyedConfig, IFlashConfigurableKeys, IOverlayableConfig, IHalEntry
    {
        public const string ConfigKey = "tp-shadow";
        /// <summary>
        /// Shared by the HAL "newring" line and the launcher's --stream-ring argument, so both
        /// sides name the same ring.
        /// </summary>
        public const string StreamRingName = "tp-shadow.trace";
        /// <summary>
        /// Requested ring size in bytes, written verbatim into the newring line: 50000000.
        /// </summary>
        public const int StreamRingRequestedBytes = 50_000_000;
        /// <summary>
        /// Scratchpad size for the ring, 16 * 1024 = 16384 bytes.
        /// </summary>
        public const int StreamRingScratchpadBytes = 16 * 1024;
        public const string DeployedMachineDirectory = "/tmp/solsarel/machine";
        public const string DeployedMachineIniPath = DeployedMachineDirectory + "/machine.ini";
        public const string TraceDirectory = "/var/log/machinekit";
        /// <summary>
        /// Default for TraceFile in both the constructor and the JSON reader:
        /// "/var/log/machinekit/tp-shadow.trace".
        /// </summary>
        public const string DefaultTraceFile = TraceDirectory + "/tp-shadow.trace";

        /// <summary>
        /// Prefix for option and flash key names; for example CANON_CAPACITY becomes
        /// "tp_shadow_canon_capacity".
        /// </summary>
        private const string FlashPrefix = "tp_shadow_";

        public string ComponentConfigTitle => "Trajectory Planner Shadow";
        public int ComponentOutputPriority { get; } = int.MinValue;
        public TitledProperty<string> Key { get; }
        public string FlashConfigGroup => "Trajectory Planner Shadow";

        public IniTitledProperty<int> CanonCapacity { get; }
        public IniTitledProperty<int> AcceptedCapacity { get; }
        public IniTitledProperty<int> RuntimeCapacity { get; }
        public IniTitledProperty<string> TraceFile { get; }
        public IniTitledProperty<double> MachineVelocity { get; }
        public IniTitledProperty<double> MachineAcceleration { get; }
        public IniTitledProperty<double> MachineJerk { get; }
        public IniTitledProperty<double> TangentialAcceleration { get; }
        public IniTitledProperty<double> TangentialJerk { get; }
        public IniTitledProperty<double> MaximumFeedScale { get; }
        public IniTitledProperty<double> CornerTolerance { get; }
        public IniTitledProperty<int> MaximumSourceSegments { get; }
        public IniTitledProperty<int> MaximumSourceEvents { get; }
        public IniTitledProperty<int> MaximumRuntimeSamples { get; }
        public IniTitledProperty<int> OutputCapacityFactor { get; }
        public IniTitledProperty<int> MaximumCandidateCycles { get; }
        public IniTitledProperty<int> MaximumJobBytes { get; }
        public IniTitledProperty<double> MaximumTrimFraction { get; }
        public IniTitledProperty<int> MaximumPendingGenerations { get; }

        /// <summary>
        /// The defaults here are repeated literally in the JSON converter, so a change to one set
        /// should be made in the other; 256 * 1024 * 1024 = 268435456 still fits in an int.
        /// </summary>
        public MachineTpShadowConfig(int canonCapacity = 4096, int acceptedCapacity = 4096, int runtimeCapacity = 8192, string traceFile = DefaultTraceFile, double machineVelocity = 4, double machineAcceleration = 100, double machineJerk = 1000, double tangentialAcceleration = 50, double tangentialJerk = 100, double maximumFeedScale = 1, double cornerTolerance = 0.001, int maximumSourceSegments = 4096, int maximumSourceEvents = 8192, int maximumRuntimeSamples = 1048576, int outputCapacityFactor = 16, int maximumCandidateCycles = 10000000, int maximumJobBytes = 256 * 1024 * 1024, double maximumTrimFraction = 0.25, int maximumPendingGenerations = 8)
        {
            // Section title "TP_SHADOW" is also what the motion module arguments reference as
            // [TP_SHADOW] and what the error messages name.
            IniSectionTitle = "TP_SHADOW";
            Key = new TitledProperty<string>("Key", ConfigKey);
            CanonCapacity = new IniTitledProperty<int>("Canon Ring Capacity", "CANON_CAPACITY", canonCapacity);
            AcceptedCapacity = new IniTitledProperty<int>("Accepted Ring Capacity", "ACCEPTED_CAPACITY", acceptedCapacity);
            RuntimeCapacity = new IniTitledProperty<int>("Runtime Ring Capacity", "RUNTIME_CAPACITY", runtimeCapacity);
            TraceFile = new IniTitledProperty<string>("Trace File", "TRACE_FILE", traceFile);
            MachineVelocity = new IniTitledProperty<double>("Machine Velocity", "MACHINE_VELOCITY", machineVelocity);
            MachineAcceleration = new IniTitledProperty<double>("Machine Acceleration", "MACHINE_ACCELERATION", machineAcceleration);
            MachineJerk = new IniTitledProperty<double>("Machine Jerk", "MACHINE_JERK", machineJerk);
            TangentialAcceleration = new IniTitledProperty<double>("Tangential Acceleration", "TANGENTIAL_ACCELERATION", tangentialAcceleration);
            TangentialJerk = new IniTitledProperty<double>("Tangential Jerk", "TANGENTIAL_JERK", tangentialJerk);
            MaximumFeedScale = new IniTitledProperty<double>("Maximum Feed Scale", "MAXIMUM_FEED_SCALE", maximumFeedScale);
            CornerTolerance = new IniTitledProperty<double>("Corner Tolerance", "CORNER_TOLERANCE", cornerTolerance);
            MaximumSourceSegments = new IniTitledProperty<int>("Maximum Source Segments", "MAXIMUM_SOURCE_SEGMENTS", maximumSourceSegments);
            MaximumSourceEvents = new IniTitledProperty<int>("Maximum Source Events", "MAXIMUM_SOURCE_EVENTS", maximumSourceEvents);
            MaximumRuntimeSamples = new IniTitledProperty<int>("Maximum Runtime Samples", "MAXIMUM_RUNTIME_SAMPLES", maximumRuntimeSamples);
            OutputCapacityFactor = new IniTitledProperty<int>("Output Capacity Factor", "OUTPUT_CAPACITY_FACTOR", outputCapacityFactor);
            MaximumCandidateCycles = new IniTitledProperty<int>("Maximum Candidate Cycles", "MAXIMUM_CANDIDATE_CYCLES", maximumCandidateCycles);
            MaximumJobBytes = new IniTitledProperty<int>("Maximum Job Bytes", "MAXIMUM_JOB_BYTES", maximumJobBytes);
            MaximumTrimFraction = new IniTitledProperty<double>("Maximum Trim Fraction", "MAXIMUM_TRIM_FRACTION", maximumTrimFraction);
            MaximumPendingGenerations = new IniTitledProperty<int>("Maximum Pending Generations", "MAXIMUM_PENDING_GENERATIONS", maximumPendingGenerations);
        }

        /// <summary>
        /// Writes the base section output first, then ENABLE=1 and the 18 numeric keys in a fixed
        /// order; an invalid value throws part way through, leaving sb holding only the lines
        /// written so far.
        /// </summary>
        public override void AppendIniData(StringBuilder sb, IEnumerable<ConfigKvp> opts)
        {
            base.AppendIniData(sb, opts);
            // Always written, because the motion module arguments reference [TP_SHADOW]ENABLE.
            sb.AppendUnixLine("ENABLE=1");
            Append(sb, CanonCapacity.Key, EffectiveInt(CanonCapacity, opts));
            Append(sb, AcceptedCapacity.Key, EffectiveInt(AcceptedCapacity, opts));
            Append(sb, RuntimeCapacity.Key, EffectiveInt(RuntimeCapacity, opts));
            Append(sb, MachineVelocity.Key, EffectiveDouble(MachineVelocity, opts));
            Append(sb, MachineAcceleration.Key, EffectiveDouble(MachineAcceleration, opts));
            Append(sb, MachineJerk.Key, EffectiveDouble(MachineJerk, opts));
            Append(sb, TangentialAcceleration.Key, EffectiveDouble(TangentialAcceleration, opts));
            Append(sb, TangentialJerk.Key, EffectiveDouble(TangentialJerk, opts));
            Append(sb, MaximumFeedScale.Key, EffectiveDouble(MaximumFeedScale, opts));
            // CornerTolerance is the one setting allowed to be zero; it must still be finite and
            // not negative.
            Append(sb, CornerTolerance.Key, EffectiveDouble(CornerTolerance, opts, true));
            Append(sb, MaximumSourceSegments.Key, EffectiveInt(MaximumSourceSegments, opts));
            Append(sb, MaximumSourceEvents.Key, EffectiveInt(MaximumSourceEvents, opts));
            Append(sb, MaximumRuntimeSamples.Key, EffectiveInt(MaximumRuntimeSamples, opts));
            Append(sb, OutputCapacityFactor.Key, EffectiveInt(OutputCapacityFactor, opts));
            Append(sb, MaximumCandidateCycles.Key, EffectiveInt(MaximumCandidateCycles, opts));
            Append(sb, MaximumJobBytes.Key, EffectiveInt(MaximumJobBytes, opts));
            // Goes through EffectiveTrimFraction, which adds an upper bound of 1 to the usual
            // positive check.
            Append(sb, MaximumTrimFraction.Key, EffectiveTrimFraction(opts));
            Append(sb, MaximumPendingGenerations.Key, EffectiveInt(MaximumPendingGenerations, opts));
        }

        /// <summary>
        /// Builds a /bin/sh script that execs tp-shadow with the ring name and the four per-run
        /// values, each single-quoted, and with stdin, stdout and stderr redirected to /dev/null.
        /// Every argument line ends in a backslash continuation, so the closing redirection line
        /// finishes the single exec command.
        /// </summary>
        public static string GetPerRunLauncherFileContents(string manifestPath, string ncPath, string configurationPath, string packageIdentity)
        {
            // Each of the three paths must be non-blank and start with "/"; a relative path such
            // as "jobs/a.nc" throws, though the message does not say which path failed.
            foreach (string path in new[] { manifestPath, ncPath, configurationPath })
            {
                if (string.IsNullOrWhiteSpace(path) ||
                    !path.StartsWith("/", StringComparison.Ordinal))
                {
                    throw new ArgumentException(
                        "tp-shadow per-run paths must be absolute controller paths");
                }
            }
            // Package identity only needs to be non-blank; any characters are allowed since
            // ShellQuote escapes them.
            if (string.IsNullOrWhiteSpace(packageIdentity))
            {
                throw new ArgumentException("tp-shadow package identity is required",
                    nameof(packageIdentity));
            }
            var sb = new StringBuilder();
            sb.AppendUnixLine("#!/bin/sh");
            sb.AppendUnixLine("exec tp-shadow \\");
            AppendLauncherArg(sb, "--stream-ring", ShellQuote(StreamRingName), true);
            AppendLauncherArg(sb, "--manifest", ShellQuote(manifestPath), true);
            AppendLauncherArg(sb, "--nc-path", ShellQuote(ncPath), true);
            AppendLauncherArg(sb, "--configuration-path", ShellQuote(configurationPath), true);
            AppendLauncherArg(sb, "--package-identity", ShellQuote(packageIdentity), true);
            // Ends the continued command; removing it would leave the last argument line ending in
            // a dangling backslash.
            sb.AppendUnixLine("  </dev/null >/dev/null 2>&1");
            return sb.ToString();
        }

        /// <summary>
        /// Returns fixed text that points the motion module at [TP_SHADOW] keys written by
        /// AppendIniData (ENABLE and the three ring capacities), so renaming a key on one side
        /// breaks the link.
        /// </summary>
        internal string GetMotionModuleArguments()
        {
            return "shadow=[TP_SHADOW]ENABLE can_cap=[TP_SHADOW]CANON_CAPACITY acc_cap=[TP_SHADOW]ACCEPTED_CAPACITY run_cap=[TP_SHADOW]RUNTIME_CAPACITY";
        }

        /// <summary>
        /// Writes a comment line plus "newring tp-shadow.trace 50000000 stream scratchpad=16384";
        /// commonComponents and opts are not used.
        /// </summary>
        public void AppendHalEntry(StringBuilder sb, MachineConfigCommonComponents commonComponents, IEnumerable<ConfigKvp> opts)
        {
            sb.AppendUnixLine("# Persistent FIFO for opted-in per-run trajectory shadow capture");
            sb.AppendUnixLine(string.Format(
                CultureInfo.InvariantCulture,
                "newring {0} {1} stream scratchpad={2}",
                StreamRingName,
                StreamRingRequestedBytes,
                StreamRingScratchpadBytes));
        }

        /// <summary>
        /// Yields 18 keys, every numeric setting and not TraceFile, matching the keys AppendIniData
        /// looks up as overrides; ints use FlashKeyType.Int and doubles FlashKeyType.Double.
        /// </summary>
        public IEnumerable<FlashConfigurableKey> GetFlashConfigurableKeys()
        {
            yield return Flash(CanonCapacity, FlashKeyType.Int); yield return Flash(AcceptedCapacity, FlashKeyType.Int);
            yield return Flash(RuntimeCapacity, FlashKeyType.Int); yield return Flash(MachineVelocity, FlashKeyType.Double);
            yield return Flash(MachineAcceleration, FlashKeyType.Double); yield return Flash(MachineJerk, FlashKeyType.Double);
            yield return Flash(TangentialAcceleration, FlashKeyType.Double); yield return Flash(TangentialJerk, FlashKeyType.Double);
            yield return Flash(MaximumFeedScale, FlashKeyType.Double); yield return Flash(CornerTolerance, FlashKeyType.Double);
            yield return Flash(MaximumSourceSegments, FlashKeyType.Int); yield return Flash(MaximumSourceEvents, FlashKeyType.Int);
            yield return Flash(MaximumRuntimeSamples, FlashKeyType.Int); yield return Flash(OutputCapacityFactor, FlashKeyType.Int);
            yield return Flash(MaximumCandidateCycles, FlashKeyType.Int); yield return Flash(MaximumJobBytes, FlashKeyType.Int);
            yield return Flash(MaximumTrimFraction, FlashKeyType.Double); yield return Flash(MaximumPendingGenerations, FlashKeyType.Int);
        }

        /// <summary>
        /// Returns this itself, not a copy, when there is no base; a base of another type fails the
        /// cast with InvalidCastException.
        /// </summary>
        public object OverlayOnBase(object baseConfig)
        {
            if (baseConfig == null) return this;
            var b = (MachineTpShadowConfig)baseConfig;
            // A fresh default instance, passed as the third argument to every OverlayOnBase helper
            // call.
            var d = new MachineTpShadowConfig();
            // Arguments are positional and must follow the constructor's parameter order; several
            // neighbours share a type, so a swap would still compile. The double settings pass
            // MCONF_DOUBLE_SCALED_VAR; the int and string ones do not.
            return new MachineTpShadowConfig(
                OverlayHelpers.OverlayOnBase(CanonCapacity, b.CanonCapacity, d.CanonCapacity),
                OverlayHelpers.OverlayOnBase(AcceptedCapacity, b.AcceptedCapacity, d.AcceptedCapacity),
                OverlayHelpers.OverlayOnBase(RuntimeCapacity, b.RuntimeCapacity, d.RuntimeCapacity),
                OverlayHelpers.OverlayOnBase(TraceFile, b.TraceFile, d.TraceFile),
                OverlayHelpers.OverlayOnBase(MachineVelocity, b.MachineVelocity, d.MachineVelocity, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MachineAcceleration, b.MachineAcceleration, d.MachineAcceleration, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MachineJerk, b.MachineJerk, d.MachineJerk, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(TangentialAcceleration, b.TangentialAcceleration, d.TangentialAcceleration, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(TangentialJerk, b.TangentialJerk, d.TangentialJerk, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaximumFeedScale, b.MaximumFeedScale, d.MaximumFeedScale, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(CornerTolerance, b.CornerTolerance, d.CornerTolerance, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaximumSourceSegments, b.MaximumSourceSegments, d.MaximumSourceSegments),
                OverlayHelpers.OverlayOnBase(MaximumSourceEvents, b.MaximumSourceEvents, d.MaximumSourceEvents),
                OverlayHelpers.OverlayOnBase(MaximumRuntimeSamples, b.MaximumRuntimeSamples, d.MaximumRuntimeSamples),
                OverlayHelpers.OverlayOnBase(OutputCapacityFactor, b.OutputCapacityFactor, d.OutputCapacityFactor),
                OverlayHelpers.OverlayOnBase(MaximumCandidateCycles, b.MaximumCandidateCycles, d.MaximumCandidateCycles),
                OverlayHelpers.OverlayOnBase(MaximumJobBytes, b.MaximumJobBytes, d.MaximumJobBytes),
                OverlayHelpers.OverlayOnBase(MaximumTrimFraction, b.MaximumTrimFraction, d.MaximumTrimFraction, MachineConfigGlobalProperties.MCONF_DOUBLE_SCALED_VAR),
                OverlayHelpers.OverlayOnBase(MaximumPendingGenerations, b.MaximumPendingGenerations, d.MaximumPendingGenerations));
        }

        /// <summary>
        /// Builds a flash key from the prefixed lower-case INI key, the display title, the type and
        /// the current value rendered with invariant culture.
        /// </summary>
        private static FlashConfigurableKey Flash<T>(IniTitledProperty<T> property, FlashKeyType type)
            => new FlashConfigurableKey(FlashPrefix + property.Key.ToLowerInvariant(), property.Title, type,
                Convert.ToString(property.Value, CultureInfo.InvariantCulture));
        /// <summary>
        /// Returns the value of the first option whose trimmed key matches case-insensitively, so "
        /// TP_SHADOW_CANON_CAPACITY " matches CANON_CAPACITY; a null option list, no match, or a
        /// match with a null value all give null, which callers treat as no override.
        /// </summary>
        private static string OptionValue<T>(IniTitledProperty<T> property, IEnumerable<ConfigKvp> opts)
        {
            var key = FlashPrefix + property.Key.ToLowerInvariant();
            return opts?.FirstOrDefault(o => string.Equals(o.Key?.Trim(), key, StringComparison.OrdinalIgnoreCase))?.Value;
        }
        /// <summary>
        /// Uses the override when present, else the stored value, and both must be greater than
        /// zero. Examples: "0" or "-5" parse and are rejected, "3000000000" overflows int and fails
        /// parsing, "12abc" fails parsing; each throws.
        /// </summary>
        private static int EffectiveInt(IniTitledProperty<int> property, IEnumerable<ConfigKvp> opts)
        {
            var text = OptionValue(property, opts);
            if (text == null) return RequirePositive(property.Key, property.Value);
            if (!int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var value))
                throw InvalidNumeric(property.Key, text);
            return RequirePositive(property.Key, value);
        }
        /// <summary>
        /// TryParse overwrites value with 0 on failure, but that case throws before it is used.
        /// NumberStyles.Float with invariant culture takes "0.5" or "1e-3" but not "1,5"; "NaN" and
        /// "Infinity" parse and are then rejected by the finiteness check.
        /// </summary>
        private static double EffectiveDouble(IniTitledProperty<double> property, IEnumerable<ConfigKvp> opts, bool allowZero = false)
        {
            var text = OptionValue(property, opts);
            var value = property.Value;
            if (text != null && !double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw InvalidNumeric(property.Key, text);
            if (double.IsNaN(value) || double.IsInfinity(value) || (allowZero ? value < 0 : value <= 0))
                throw InvalidNumeric(property.Key, text ?? Format(value));
            return value;
        }
        /// <summary>
        /// Limits the trim fraction to the range (0, 1]: 0.25 and 1 pass, 1.5 and 0 throw.
        /// </summary>
        private double EffectiveTrimFraction(IEnumerable<ConfigKvp> opts)
        {
            var value = EffectiveDouble(MaximumTrimFraction, opts);
            if (value > 1) throw InvalidNumeric(MaximumTrimFraction.Key, Format(value));
            return value;
        }
        /// <summary>
        /// Shared positive check for int settings, whether they came from an override or the stored
        /// value.
        /// </summary>
        private static int RequirePositive(string key, int value)
        {
            if (value <= 0) throw InvalidNumeric(key, value.ToString(CultureInfo.InvariantCulture));
            return value;
        }
        /// <summary>
        /// Builds messages such as "TP_SHADOW MAXIMUM_JOB_BYTES has invalid numeric value 'abc'.";
        /// returned rather than thrown so callers can use it in throw statements.
        /// </summary>
        private static ArgumentException InvalidNumeric(string key, string value)
            => new ArgumentException("TP_SHADOW " + key + " has invalid numeric value '" + value + "'.");
        /// <summary>
        /// Keeps at least one decimal and up to 15 more: 2 becomes "2.0" and 0.001 stays "0.001".
        /// </summary>
        private static string Format(double value)
            => value.ToString("0.0##############", CultureInfo.InvariantCulture);
        /// <summary>
        /// Invariant culture keeps a dot as the decimal separator whatever the controller locale,
        /// so 0.001 is written as "0.001".
        /// </summary>
        private static void Append(StringBuilder sb, string key, object value)
            => sb.AppendUnixLine(key + "=" + Convert.ToString(value, CultureInfo.InvariantCulture));
        /// <summary>
        /// Indents each argument by two spaces; continued appends the trailing " \" that joins the
        /// line to the next.
        /// </summary>
        private static void AppendLauncherArg(StringBuilder sb, string name, string value, bool continued)
            => sb.AppendUnixLine("  " + name + " " + value + (continued ? " \\" : string.Empty));
        /// <summary>
        /// Wraps in single quotes and turns each embedded quote into close-quote, double-quoted
        /// quote, reopen-quote: it's becomes 'it'"'"'s'.
        /// </summary>
        private static string ShellQuote(string value)
            => "'" + value.Replace("'", "'\"'\"'") + "'";
    }

    /// <summary>
    /// Reads and writes every setting except Key, which the constructor always sets to "tp-shadow".
    /// </summary>
    public sealed class MachineTpShadowConfigJsonConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType) => objectType == typeof(MachineTpShadowConfig);

        public override object ReadJson(JsonReader reader, Type objectType,
            object existingValue, JsonSerializer serializer)
        {
            // The whole object is loaded first, so the order of properties in the JSON does not
            // matter.
            var obj = Newtonsoft.Json.Linq.JObject.Load(reader);
            // A missing property falls back to the same default the constructor uses, so "{}"
            // yields the same values as new MachineTpShadowConfig().
            return new MachineTpShadowConfig(
                obj.ReadProperty("CanonCapacity", 4096), obj.ReadProperty("AcceptedCapacity", 4096),
                obj.ReadProperty("RuntimeCapacity", 8192), obj.ReadProperty("TraceFile", MachineTpShadowConfig.DefaultTraceFile),
                obj.ReadProperty("MachineVelocity", 4.0), obj.ReadProperty("MachineAcceleration", 100.0),
                obj.ReadProperty("MachineJerk", 1000.0), obj.ReadProperty("TangentialAcceleration", 50.0),
                obj.ReadProperty("TangentialJerk", 100.0), obj.ReadProperty("MaximumFeedScale", 1.0),
                obj.ReadProperty("CornerTolerance", 0.001), obj.ReadProperty("MaximumSourceSegments", 4096),
                obj.ReadProperty("MaximumSourceEvents", 8192), obj.ReadProperty("MaximumRuntimeSamples", 1048576),
                obj.ReadProperty("OutputCapacityFactor", 16), obj.ReadProperty("MaximumCandidateCycles", 10000000),
                obj.ReadProperty("MaximumJobBytes", 256 * 1024 * 1024), obj.ReadProperty("MaximumTrimFraction", 0.25),
                obj.ReadProperty("MaximumPendingGenerations", 8));
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var shadow = (MachineTpShadowConfig)value;
            writer.WriteStartObject();
            // The type property is written before the settings; ReadJson does not read it back.
            writer.WriteTypeProperty(shadow);
            writer.WriteProperty("CanonCapacity", shadow.CanonCapacity);
            writer.WriteProperty("AcceptedCapacity", shadow.AcceptedCapacity);
            writer.WriteProperty("RuntimeCapacity", shadow.RuntimeCapacity);
            writer.WriteProperty("TraceFile", shadow.TraceFile);
            writer.WriteProperty("MachineVelocity", shadow.MachineVelocity);
            writer.WriteProperty("MachineAcceleration", shadow.MachineAcceleration);
            writer.WriteProperty("MachineJerk", shadow.MachineJerk);
            writer.WriteProperty("TangentialAcceleration", shadow.TangentialAcceleration);
            writer.WriteProperty("TangentialJerk", shadow.TangentialJerk);
            writer.WriteProperty("MaximumFeedScale", shadow.MaximumFeedScale);
            writer.WriteProperty("CornerTolerance", shadow.CornerTolerance);
            writer.WriteProperty("MaximumSourceSegments", shadow.MaximumSourceSegments);
            writer.WriteProperty("MaximumSourceEvents", shadow.MaximumSourceEvents);
            writer.WriteProperty("MaximumRuntimeSamples", shadow.MaximumRuntimeSamples);
            writer.WriteProperty("OutputCapacityFactor", shadow.OutputCapacityFactor);
            writer.WriteProperty("MaximumCandidateCycles", shadow.MaximumCandidateCycles);
            writer.WriteProperty("MaximumJobBytes", shadow.MaximumJobBytes);
            writer.WriteProperty("MaximumTrimFraction", shadow.MaximumTrimFraction);
            writer.WriteProperty("MaximumPendingGenerations", shadow.MaximumPendingGenerations);
            writer.WriteEndObject();
        }
    }
}
