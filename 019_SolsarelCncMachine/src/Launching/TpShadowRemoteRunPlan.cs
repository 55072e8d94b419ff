/*
 * Derives the remote file layout for one run from a caller-supplied token. The manifest, launcher
 * and configuration files share a token-specific prefix, and the program list has the main NC path
 * first, followed by its subroutines. BuildConfigurationEvidence writes a text record of the
 * stream settings, PackageIdentity and a SHA-256 line for each input file, using a hash function
 * the caller supplies. EvidenceFiles pairs remote paths with local file names, and StagingFiles
 * lists only the token-specific files.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Solsarel.Cnc.Machine.Automatic;
using Solsarel.Core;

namespace Solsarel.Cnc.Machine.Launching
{
    // Plans one temporary, nonce-isolated remote run.
    internal sealed class TpShadowRemoteRunPlan
    {
        /// <summary>
        /// This path is shared by every run, so it is hashed and collected but never listed among
        /// the staging files.
        /// </summary>
        private const string RemoteMachineConfigurationPath = "/tmp/solsarel/machine/machine.ini";

        public string ManifestPath { get; private set; }
        public string LauncherPath { get; private set; }
        public string ConfigurationPath { get; private set; }
        public string PackageIdentity { get; set; }
        public List<string> ProgramPaths { get; private set; }

        private TpShadowRemoteRunPlan() { }

        public static TpShadowRemoteRunPlan Create(TpShadowRunContext context, string token)
        {
            if (context == null) throw new ArgumentNullException("context");
            if (string.IsNullOrWhiteSpace(token)) throw new ArgumentException("A unique staging token is required.", "token");

            // A token "abc" gives, for example, "/var/log/machinekit/tp-shadow-abc.manifest".
            var prefix = "/var/log/machinekit/tp-shadow-" + token;
            var plan = new TpShadowRemoteRunPlan();
            plan.ManifestPath = prefix + ".manifest";
            plan.LauncherPath = prefix + ".launch";
            plan.ConfigurationPath = prefix + ".configuration.txt";
            // Distinct keeps the first occurrence in order, so the main program stays at index 0,
            // and a subroutine identical to it or to an earlier one is dropped.
            plan.ProgramPaths = new[] { context.ControllerNcPath }
                .Concat(context.ControllerSubroutinePaths)
                .Distinct(StringComparer.Ordinal)
                .ToList();
            return plan;
        }

        /// <summary>
        /// The hash function is called once for each input path. Each line puts two spaces between
        /// the hash and the path, and a null PackageIdentity leaves the value after
        /// "package_identity=" empty.
        /// </summary>
        public string BuildConfigurationEvidence(Func<string, string> sha256)
        {
            if (sha256 == null) throw new ArgumentNullException("sha256");
            var builder = new StringBuilder();
            builder.AppendUnixLine("TPSHCFG1");
            builder.AppendUnixLine("stream_ring=tp-shadow.trace");
            builder.AppendUnixLine(
                "stream_ring_requested_bytes=" +
                50000000.ToString(CultureInfo.InvariantCulture));
            builder.AppendUnixLine(
                "stream_ring_scratchpad_bytes=" +
                16384.ToString(CultureInfo.InvariantCulture));
            builder.AppendUnixLine("package_identity=" + PackageIdentity);
            foreach (var path in ConfigurationInputPaths())
                builder.AppendUnixLine("sha256=" + sha256(path) + "  " + path);
            return builder.ToString();
        }

        public IEnumerable<string> ConfigurationInputPaths()
        {
            return new[] { RemoteMachineConfigurationPath, LauncherPath }
                .Concat(ProgramPaths);
        }

        public IEnumerable<Tuple<string, string>> EvidenceFiles()
        {
            yield return Tuple.Create(RemoteMachineConfigurationPath, "machine.ini");
            yield return Tuple.Create(LauncherPath, "tp-shadow.launch");
            yield return Tuple.Create(ConfigurationPath, "configuration-evidence.txt");
            // ProgramPaths always has the main path at index 0 after Create. "/nc/part.ngc"
            // becomes "main-part.ngc", and the second subroutine becomes "subroutine-002-" plus
            // its file name.
            yield return Tuple.Create(ProgramPaths[0], "main-" + RemoteFileName(ProgramPaths[0]));
            for (var i = 1; i < ProgramPaths.Count; i++)
            {
                yield return Tuple.Create(ProgramPaths[i], "subroutine-" + i.ToString("D3", CultureInfo.InvariantCulture) + "-" + RemoteFileName(ProgramPaths[i]));
            }
        }

        public IEnumerable<string> StagingFiles()
        {
            yield return LauncherPath;
            yield return ConfigurationPath;
            yield return ManifestPath;
        }

        private static string RemoteFileName(string path)
        {
            var separator = path.LastIndexOf('/');
            // A path with no slash is returned whole.
            return separator < 0 ? path : path.Substring(separator + 1);
        }
    }
}
