/*
 * Checks ShadowManifest.Parse on UTF-8 text made of a header line and one key=value line per key.
 * GoodFields builds a manifest that parses. Each rejection case in RejectsABadManifest starts from
 * a fresh copy of it and breaks exactly one thing, so a throw can only come from that change.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Bellefen.Service.Shadow;
using Xunit;

namespace Solsarel.Tests.Bellefen
{
    public class ShadowManifestTests
    {
        /// <summary>
        /// The full key set GoodFields fills in; the tests show that dropping one of these keys
        /// (run_id) or adding one outside the set (extra) makes Parse throw.
        /// </summary>
        private static readonly string[] Keys =
        {
            "mode", "trace_close_status", "worker_status", "hal_counters_available", "canon_records",
            "accepted_records", "runtime_records", "invalid_records", "sequence_gaps", "semantic_invalidations",
            "stale_records", "invalid_stream_generations", "completed_generations", "canon_dropped",
            "canon_high_water_bytes", "accepted_dropped", "accepted_high_water_bytes", "runtime_dropped",
            "runtime_high_water_bytes", "trace_bytes", "stream_ring_size_bytes", "stream_ring_usable_bytes",
            "result_bytes", "worker_elapsed_nanoseconds", "maximum_rss_kib", "trace_sha256", "capture_id",
            "result_sha256", "configuration_sha256", "worker_sha256", "machinekit_identity", "worker_identity",
            "package_identity", "maximum_source_segments", "maximum_source_events", "maximum_runtime_samples",
            "output_capacity_factor", "maximum_candidate_cycles", "maximum_job_bytes", "lookahead_depth",
            "planning_trigger_depth", "minimum_finalized_runway", "maximum_plan_nanoseconds", "machine_velocity",
            "machine_acceleration", "machine_jerk", "tangential_acceleration", "tangential_jerk",
            "maximum_feed_scale", "corner_tolerance", "smoothing_tolerance", "maximum_trim_fraction",
            "planning_cycle_period", "maximum_pending_generations", "source_layout_version",
            "source_stream_phase", "source_structurally_valid", "task_terminal_accepted",
            "lifecycle_final_state", "lifecycle_transitions", "lifecycle_arming_nanoseconds",
            "lifecycle_capturing_nanoseconds", "lifecycle_draining_nanoseconds", "lifecycle_terminal_nanoseconds",
            "nc_sha256", "run_id", "capture_complete", "bundle_metadata_complete",
        };

        private static Dictionary<string, string> GoodFields()
        {
            // Every key starts at "1", which Parse accepts for all the keys left at it; the
            // overrides below give the keys that need another form: a signed -1, an exponent
            // float, 64-character digests and a 32-character capture id.
            var fields = Keys.ToDictionary(k => k, k => "1");
            fields["mode"] = "live";
            fields["maximum_job_bytes"] = "-1";
            fields["trace_bytes"] = "4096";
            fields["machine_velocity"] = "2.5e2";
            foreach (var key in new[] { "trace_sha256", "result_sha256", "nc_sha256", "configuration_sha256", "worker_sha256" })
                fields[key] = new string('a', 64);
            fields["capture_id"] = "0123456789abcdef0123456789abcdef";
            fields["machinekit_identity"] = fields["worker_identity"] = fields["package_identity"] = "tp-shadow=1.0";
            // Usable 4095 under a size of 4096 parses, while usable equal to the size is rejected
            // in RejectsABadManifest.
            fields["stream_ring_size_bytes"] = "4096";
            fields["stream_ring_usable_bytes"] = "4095";
            return fields;
        }

        /// <summary>
        /// The header ends in CRLF while each field, the last one included, ends in LF, so a
        /// passing parse shows that both line endings are accepted.
        /// </summary>
        private static byte[] Text(Dictionary<string, string> fields, string header = "TPSHMAN3") =>
            Encoding.UTF8.GetBytes(header + "\r\n" + string.Join("\n", fields.Select(f => f.Key + "=" + f.Value)) + "\n");

        [Fact]
        public void ParsesAGoodManifest()
        {
            var manifest = ShadowManifest.Parse(Text(GoodFields()));

            Assert.Equal("0123456789abcdef0123456789abcdef", manifest.CaptureId);
            Assert.Equal(4096ul, manifest.TraceBytes);
            // Both flags come from the "1" that GoodFields leaves in capture_complete and
            // trace_close_status.
            Assert.True(manifest.CaptureComplete && manifest.TraceClosed);
        }

        [Fact]
        public void RejectsABadManifest()
        {
            Assert.Throws<ShadowProtocolException>(() => ShadowManifest.Parse(Text(GoodFields(), "TPSHMAN2")));

            var missing = GoodFields();
            missing.Remove("run_id");
            Assert.Throws<ShadowProtocolException>(() => ShadowManifest.Parse(Text(missing)));

            var unknown = GoodFields();
            unknown["extra"] = "1";
            Assert.Throws<ShadowProtocolException>(() => ShadowManifest.Parse(Text(unknown)));

            var ring = GoodFields();
            ring["stream_ring_usable_bytes"] = "4096";
            Assert.Throws<ShadowProtocolException>(() => ShadowManifest.Parse(Text(ring)));

            var bit = GoodFields();
            // capture_complete parses as "1" in GoodFields but is rejected as "2", so it is not
            // read as just any nonzero number.
            bit["capture_complete"] = "2";
            Assert.Throws<ShadowProtocolException>(() => ShadowManifest.Parse(Text(bit)));
        }
    }
}
