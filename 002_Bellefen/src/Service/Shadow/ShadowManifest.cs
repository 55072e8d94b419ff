/*
 * Parses and validates a TPSHMAN3 manifest: UTF-8 text whose first line is the header and whose
 * remaining lines are key=value pairs. Parse checks the line structure and that the keys are
 * exactly RequiredKeys, each once. Validate then checks each value's type by the key set it
 * belongs to, plus the cross-field rules, and only after both is an instance created. The
 * properties read values straight from the stored strings and rely on that validation for their
 * formats.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Bellefen.Service.Shadow
{
    /// <summary>Strict TPSHMAN3 field validation.</summary>
    internal sealed class ShadowManifest
    {
        /// <summary>
        /// Every key a manifest must contain; Parse also rejects any key outside this set.
        /// Comparison is ordinal, so a key differing only in case counts as unknown.
        /// </summary>
        private static readonly HashSet<string> RequiredKeys =
            new HashSet<string>(new[]
            {
                "mode", "trace_close_status", "worker_status", "hal_counters_available",
                "canon_records", "accepted_records", "runtime_records", "invalid_records",
                "sequence_gaps", "semantic_invalidations", "stale_records",
                "invalid_stream_generations", "completed_generations", "canon_dropped",
                "canon_high_water_bytes", "accepted_dropped", "accepted_high_water_bytes",
                "runtime_dropped", "runtime_high_water_bytes", "trace_bytes",
                "stream_ring_size_bytes", "stream_ring_usable_bytes",
                "result_bytes", "worker_elapsed_nanoseconds", "maximum_rss_kib", "trace_sha256",
                "capture_id", "result_sha256", "configuration_sha256", "worker_sha256",
                "machinekit_identity", "worker_identity", "package_identity",
                "maximum_source_segments",
                "maximum_source_events", "maximum_runtime_samples",
                "output_capacity_factor", "maximum_candidate_cycles",
                "maximum_job_bytes", "lookahead_depth",
                "planning_trigger_depth", "minimum_finalized_runway",
                "maximum_plan_nanoseconds", "machine_velocity", "machine_acceleration",
                "machine_jerk", "tangential_acceleration", "tangential_jerk",
                "maximum_feed_scale", "corner_tolerance", "smoothing_tolerance",
                "maximum_trim_fraction", "planning_cycle_period",
                "maximum_pending_generations",
                "source_layout_version", "source_stream_phase", "source_structurally_valid",
                "task_terminal_accepted", "lifecycle_final_state", "lifecycle_transitions",
                "lifecycle_arming_nanoseconds", "lifecycle_capturing_nanoseconds",
                "lifecycle_draining_nanoseconds", "lifecycle_terminal_nanoseconds",
                "nc_sha256", "run_id",
                "capture_complete", "bundle_metadata_complete"
            }, StringComparer.Ordinal);

        /// <summary>
        /// Values for these keys skip the numeric checks; Validate applies its own format rules to
        /// mode, the SHA-256 fields and capture_id afterwards.
        /// </summary>
        private static readonly HashSet<string> TextKeys =
            new HashSet<string>(new[] { "mode", "trace_sha256", "capture_id",
                                        "result_sha256", "nc_sha256",
                                        "configuration_sha256", "worker_sha256",
                                        "machinekit_identity", "worker_identity",
                                        "package_identity" },
                                StringComparer.Ordinal);
        /// <summary>
        /// Keys whose values must parse as finite doubles in invariant-culture float syntax.
        /// </summary>
        private static readonly HashSet<string> DoubleKeys =
            new HashSet<string>(new[] { "machine_velocity", "machine_acceleration",
                                        "machine_jerk", "tangential_acceleration",
                                        "tangential_jerk", "maximum_feed_scale",
                                        "corner_tolerance", "smoothing_tolerance",
                                        "maximum_trim_fraction", "planning_cycle_period" },
                                StringComparer.Ordinal);

        /// <summary>
        /// Validated raw text of every required key, set once by the constructor.
        /// </summary>
        private readonly Dictionary<string, string> fields_;

        private ShadowManifest(Dictionary<string, string> fields) { fields_ = fields; }
        public string CaptureId => fields_["capture_id"];
        /// <summary>
        /// Parsed on each access; Validate has already proved this text parses as ulong, so the
        /// parse does not throw.
        /// </summary>
        public ulong TraceBytes => ulong.Parse(fields_["trace_bytes"], CultureInfo.InvariantCulture);
        public string TraceSha256 => fields_["trace_sha256"];
        public ulong CanonRecords => ulong.Parse(fields_["canon_records"], CultureInfo.InvariantCulture);
        public uint SourceStreamPhase => uint.Parse(
            fields_["source_stream_phase"], CultureInfo.InvariantCulture);
        /// <summary>
        /// Validate restricts these flags to "0" or "1", so any value other than "1" reads as
        /// false.
        /// </summary>
        public bool TraceClosed => fields_["trace_close_status"] == "1";
        public bool SourceStructurallyValid => fields_["source_structurally_valid"] == "1";
        public bool CaptureComplete => fields_["capture_complete"] == "1";
        public bool BundleMetadataComplete => fields_["bundle_metadata_complete"] == "1";
        public uint LifecycleFinalState => uint.Parse(
            fields_["lifecycle_final_state"], CultureInfo.InvariantCulture);

        /// <summary>
        /// Throws ShadowProtocolException on invalid UTF-8, a wrong header, a line with no key
        /// before '=', an unknown or repeated key, any missing key (listed in sorted order), or a
        /// value that fails Validate.
        /// </summary>
        public static ShadowManifest Parse(byte[] bytes)
        {
            string text;
            try { text = new UTF8Encoding(false, true).GetString(bytes); }
            catch (DecoderFallbackException exception)
            { throw new ShadowProtocolException("manifest is not valid UTF-8", exception); }
            // CRLF becomes LF before splitting, so both line endings are accepted; a lone CR stays
            // inside the value.
            string[] lines = text.Replace("\r\n", "\n").Split('\n');
            if (lines.Length == 0 ||
                !string.Equals(lines[0], "TPSHMAN3", StringComparison.Ordinal))
                throw new ShadowProtocolException("manifest header is not TPSHMAN3");
            var fields = new Dictionary<string, string>(StringComparer.Ordinal);
            // One empty final element, from a trailing newline, is dropped; any other empty line
            // has no '=' and is rejected as malformed. Example: "TPSHMAN3\nmode=live\n" splits
            // into three elements and only lines[1] is read.
            int valueCount = lines.Length;
            if (valueCount > 1 && lines[valueCount - 1].Length == 0)
                --valueCount;
            for (int i = 1; i < valueCount; ++i)
            {
                // Splitting at the first '=' lets a value contain '='; separator 0 (empty key) and
                // -1 (no '=') both fail.
                int separator = lines[i].IndexOf('=');
                if (separator <= 0)
                    throw new ShadowProtocolException("manifest contains a malformed field");
                string key = lines[i].Substring(0, separator);
                string value = lines[i].Substring(separator + 1);
                if (!RequiredKeys.Contains(key))
                    throw new ShadowProtocolException("manifest field is unknown: " + key);
                if (fields.ContainsKey(key))
                    throw new ShadowProtocolException("manifest field is duplicated: " + key);
                fields.Add(key, value);
            }
            string[] missing = RequiredKeys
                .Where(key => !fields.ContainsKey(key))
                .OrderBy(key => key)
                .ToArray();
            if (missing.Length != 0)
                throw new ShadowProtocolException(
                    "manifest fields are missing: " + string.Join(", ", missing));
            Validate(fields);
            return new ShadowManifest(fields);
        }

        /// <summary>
        /// Type checks run over every field first, then the cross-field rules. A value of the wrong
        /// kind is therefore reported before any rule that would parse it.
        /// </summary>
        private static void Validate(Dictionary<string, string> fields)
        {
            foreach (KeyValuePair<string, string> pair in fields)
            {
                if (TextKeys.Contains(pair.Key))
                    continue;
                if (DoubleKeys.Contains(pair.Key))
                {
                    double value;
                    if (!double.TryParse(pair.Value, NumberStyles.Float,
                        CultureInfo.InvariantCulture, out value) ||
                        double.IsNaN(value) || double.IsInfinity(value))
                        throw new ShadowProtocolException(
                            "manifest field is not finite binary64 text: " + pair.Key);
                    continue;
                }
                // These three accept signed 64-bit text; every other non-text, non-double key must
                // be an unsigned 64-bit integer. NumberStyles.Integer allows surrounding
                // whitespace and a leading sign.
                if (pair.Key == "maximum_job_bytes" ||
                    pair.Key == "worker_status" ||
                    pair.Key == "trace_close_status")
                {
                    long value;
                    if (!long.TryParse(pair.Value, NumberStyles.Integer,
                        CultureInfo.InvariantCulture, out value))
                        throw new ShadowProtocolException(
                            "manifest field is not a signed integer: " + pair.Key);
                    continue;
                }
                ulong unsigned;
                if (!ulong.TryParse(pair.Value, NumberStyles.Integer,
                    CultureInfo.InvariantCulture, out unsigned))
                    throw new ShadowProtocolException(
                        "manifest field is not an unsigned integer: " + pair.Key);
            }
            if (fields["mode"] != "live" && fields["mode"] != "replay")
                throw new ShadowProtocolException("manifest mode is invalid");
            // These flags must be exactly "0" or "1"; text such as "01" or " 1" passes the integer
            // checks above but is rejected here.
            foreach (string key in new[] { "trace_close_status",
                                           "hal_counters_available",
                                           "source_structurally_valid",
                                           "task_terminal_accepted",
                                           "capture_complete",
                                           "bundle_metadata_complete" })
                if (fields[key] != "0" && fields[key] != "1")
                    throw new ShadowProtocolException("manifest bit is invalid: " + key);
            // Each hash is either empty or exactly 64 lowercase hex digits; uppercase hex is
            // rejected.
            foreach (string key in new[] { "trace_sha256", "result_sha256", "nc_sha256",
                                           "configuration_sha256", "worker_sha256" })
                if (!IsLowerHex(fields[key], 64, true))
                    throw new ShadowProtocolException(
                        "manifest SHA-256 field is invalid: " + key);
            if (!IsLowerHex(fields["capture_id"], 32, true))
                throw new ShadowProtocolException("manifest capture_id is invalid");
            // Both values already passed the unsigned check, so Parse cannot fail here.
            ulong ringSize = ulong.Parse(fields["stream_ring_size_bytes"],
                                         CultureInfo.InvariantCulture);
            ulong ringUsable = ulong.Parse(fields["stream_ring_usable_bytes"],
                                           CultureInfo.InvariantCulture);
            // The ring sizes are either both zero, or nonzero with usable exactly one less than
            // size, and in that case capture_id must be non-empty. Example: size 65536 with usable
            // 65535 passes; usable 65536, or size 0 with usable 1, fails.
            if ((ringSize == 0) != (ringUsable == 0) ||
                (ringSize != 0 && (ringUsable + 1 != ringSize ||
                                   !IsLowerHex(fields["capture_id"], 32, false))))
                throw new ShadowProtocolException(
                    "manifest stream-ring identity or capacity is invalid");
        }

        /// <summary>
        /// True for exactly length characters from 0-9 and a-f, or for null or empty text when
        /// allowEmpty is set.
        /// </summary>
        private static bool IsLowerHex(string value, int length, bool allowEmpty) =>
            (allowEmpty && string.IsNullOrEmpty(value)) ||
            (value != null && value.Length == length &&
             value.All(c => (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f')));
    }
}
