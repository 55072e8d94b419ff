/*
 * Drives a remote controller over SSH and SFTP, and every remote call opens its own client from
 * the stored connection info and closes it before returning. One group of methods resets the
 * controller clock and stops runtime processes, reads the control and machine config files, and
 * replaces the machine config through SwapFlashConfig's backup, delete, upload and assign
 * sequence. A second group runs a trajectory shadow capture. StartAndArmTpShadow stages per-run
 * files and arms the HAL component, DisarmTpShadow or CancelTpShadow stop it, and
 * CollectTpShadowEvidence downloads the results and removes the staging files. The only state
 * shared across these calls is the active run plan, and it is guarded by a lock.
 */
namespace Solsarel.Cnc.Machine.Launching
{
    using Solsarel.Core;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using Solsarel.Cnc.Configuration;
    using global::Bellefen.Core;
    using Solsarel.Cnc.Machine.Automatic;
    using Solsarel.Cnc.Nc;
    using Renci.SshNet;
    using System.Xml.Schema;

    public class RemoteMachine : ITpShadowRemoteControl
    {
        private readonly ConnectionInfo remoteSshInfo_;
        private readonly IObjectSerializer serializer_;
        /// <summary>
        /// Per-command timeouts. The 5 s value covers state probes and hashing. The 15 s value
        /// covers arming and is also the overall deadline for WaitForTpShadowCapturing. The 60 s
        /// value covers disarming, which waits for the recorder process to exit.
        /// </summary>
        private static readonly TimeSpan TpShadowStateCommandTimeout = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan TpShadowArmCommandTimeout = TimeSpan.FromSeconds(15);
        private static readonly TimeSpan TpShadowDisarmCommandTimeout = TimeSpan.FromSeconds(60);
        private readonly object tpShadowSync_ = new object();
        /// <summary>
        /// Holds the plan staged by StartAndArmTpShadow. While it is non-null, a new start is
        /// refused until CancelTpShadow or CollectTpShadowEvidence clears it. It is read and
        /// written only under tpShadowSync_.
        /// </summary>
        private TpShadowRemoteRunPlan? activeTpShadowRun_;

        /// <summary>
        /// Remote staging path for the machine config. It is the target of uploads and the source
        /// for the flash or home-directory copy, and is shell-quoted wherever it reaches a command.
        /// </summary>
        public string RemoteMachineConfigFilename { get; set; } = "/tmp/mconfig.json";

        public string RemoteControlConfigFilename { get; set; } = "/tmp/control.json";

        public string RemoteConfigFlashDevice { get; set; } = "/dev/mtdblock0";

        public RemoteMachine(ConnectionInfo sshConnectionInfo, IObjectSerializer serializer)
        {
            this.remoteSshInfo_ = sshConnectionInfo ?? throw new ArgumentNullException("sshConnectionInfo");
            this.serializer_ = serializer ?? throw new ArgumentNullException("serializer");
        }

        /// <summary>
        /// Sets the controller clock and resets the runtime. NTP is disabled first so the manual
        /// time is not overwritten, and the service is stopped before its runtime files are
        /// removed. Exit statuses are not checked here, so a failed step does not stop the later
        /// ones; only the final process wait can throw.
        /// </summary>
        public void SynchronizeRemoteClock(DateTime currentTime)
        {
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();

                // turn off ntp sync
                sshClient.CreateCommand("sudo timedatectl set-ntp false").Execute();

                // set the time
                string timeStr = currentTime.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
                // The invariant-culture, 24-hour format keeps the remote command's input
                // independent of the local culture.
                sshClient.CreateCommand($"sudo timedatectl set-time '" + timeStr + "'").Execute();

                // stop the firmware service
                sshClient.CreateCommand("sudo service mkl stop").Execute();

                // remove old machinekit runtime files
                sshClient.CreateCommand("sudo rm -r /tmp/solsarel/*").Execute();
                sshClient.CreateCommand("sudo rm /tmp/linuxcnc.debug*").Execute();
                sshClient.CreateCommand("sudo rm /tmp/linuxcnc.print*").Execute();

                // remove update folder
                sshClient.CreateCommand("sudo rm -r /home/mdadmn/jd2update").Execute();

                var processNames = new[] { "linuxcnc", "mklauncher", "mkwrapper" };
                // Runs last, after the service stop, so the wait covers processes that the stop
                // left behind.
                StopLingeringProcesses(sshClient, processNames);

                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Escalates in three stages. It first waits about 10 s (20 × 500 ms) for a natural exit,
        /// then sends TERM to the names still running and waits about 5 s. It then sends KILL and
        /// waits another 5 s, and throws if any name still matches.
        /// </summary>
        private static void StopLingeringProcesses(SshClient client, IEnumerable<string> processNames)
        {
            // Materialized once because the list is reused by three waits and two filters.
            var processList = processNames.ToList();
            if (WaitForProcessesToExit(client, processList, attempts: 20, delayMs: 500))
            {
                return;
            }

            foreach (var process in processList.Where(process => ProcessIsRunning(client, process)))
            {
                client.CreateCommand($"sudo pkill -TERM -x {ShellQuote(process)}").Execute();
            }

            if (WaitForProcessesToExit(client, processList, attempts: 10, delayMs: 500))
            {
                return;
            }

            foreach (var process in processList.Where(process => ProcessIsRunning(client, process)))
            {
                client.CreateCommand($"sudo pkill -KILL -x {ShellQuote(process)}").Execute();
            }

            if (!WaitForProcessesToExit(client, processList, attempts: 10, delayMs: 500))
            {
                throw new InvalidOperationException("Remote machinekit processes did not exit after cleanup.");
            }
        }

        /// <summary>
        /// Polls up to attempts times with delayMs sleeps, then does one more check after the last
        /// sleep. With attempts 20 that is at most 21 checks and 20 sleeps (about 10 s). It returns
        /// true as soon as no name runs, and with attempts 0 it just checks once.
        /// </summary>
        private static bool WaitForProcessesToExit(SshClient client, IEnumerable<string> processNames, int attempts, int delayMs)
        {
            for (var attempt = 0; attempt < attempts; attempt++)
            {
                if (!processNames.Any(process => ProcessIsRunning(client, process)))
                {
                    return true;
                }

                System.Threading.Thread.Sleep(delayMs);
            }

            return !processNames.Any(process => ProcessIsRunning(client, process));
        }

        /// <summary>
        /// pgrep -x prints the PIDs of processes whose name matches exactly. Any non-blank output
        /// counts as running; the exit status is not consulted.
        /// </summary>
        private static bool ProcessIsRunning(SshClient client, string processName)
        {
            var command = client.CreateCommand($"pgrep -x {ShellQuote(processName)}");
            command.Execute();
            return !string.IsNullOrWhiteSpace(command.Result);
        }

        /// <summary>
        /// Downloads the whole control config file into memory, decodes it as UTF-8 and
        /// deserializes it with the injected serializer.
        /// </summary>
        public ControlFirmwareDescriptor? QueryControlConfig()
        {
            string? controllerFileContents;
            using (var sftpClient = new SftpClient(this.remoteSshInfo_))
            {
                sftpClient.Connect();
                using (var mem = new MemoryStream())
                {
                    sftpClient.DownloadFile(this.RemoteControlConfigFilename, mem, null);
                    controllerFileContents = System.Text.Encoding.UTF8.GetString(mem.ToArray());
                }
                sftpClient.Disconnect();
            }

            if (controllerFileContents != null)
            {
                return this.serializer_.Deserialize<ControlFirmwareDescriptor>(controllerFileContents);
            }

            return null;
        }

        /// <summary>
        /// Streams the output of `ethercat slaves` and keeps the last whitespace-separated token of
        /// each non-empty line. It returns the first token containing "CS" in output order, or null
        /// if none does. For example, a line "a  b c" contributes "c".
        /// </summary>
        public string QueryIoGatewayType()
        {
            string retVal = null;
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();
                var cmd = sshClient.CreateCommand($"sudo ethercat slaves");

                // async execute for streaming output
                var asyncResult = cmd.BeginExecute();

                List<string> slaveNames = new();

                // leaveOpen is true so the command's output stream stays usable for EndExecute.
                // The reader detects a byte-order mark and uses a 1024-byte buffer.
                using (var reader = new StreamReader(cmd.OutputStream, System.Text.Encoding.UTF8, true, 1024, true))
                {
                    // Reads lines until the asynchronous command reports completion. The check
                    // comes after each read, so at least one read is attempted.
                    do
                    {
                        string? line = reader.ReadLine();
                        if (!string.IsNullOrEmpty(line))
                        {
                            var toks = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                            if(toks.Length>0)
                            slaveNames.Add(toks[toks.Length-1]);
                        }
                    }
                    while (!asyncResult.IsCompleted);
                }

                cmd.EndExecute(asyncResult);
                sshClient.Disconnect();
                // Contains is an ordinal, case-sensitive match.
                retVal = slaveNames.FirstOrDefault(x => x.Contains("CS"));
            }

            return retVal;
        }

        /// <summary>
        /// Same download-and-deserialize path as QueryControlConfig, but applied to the machine
        /// config file.
        /// </summary>
        public FlashMachineConfig? QueryRemoteFlashConfig()
        {
            string? fileContents;
            using (var sftpClient = new SftpClient(this.remoteSshInfo_))
            {
                sftpClient.Connect();
                using (var mem = new MemoryStream())
                {
                    sftpClient.DownloadFile(this.RemoteMachineConfigFilename, mem, null);
                    fileContents = System.Text.Encoding.UTF8.GetString(mem.ToArray());
                }
                sftpClient.Disconnect();
            }

            if (fileContents != null)
            {
                return this.serializer_.Deserialize<FlashMachineConfig>(fileContents);
            }

            return null;
        }

        /// <summary>
        /// Removes the first Options entry keyed "GPIOG" from the caller's own config object, so
        /// the caller sees the change. It then serializes the config and uploads it over
        /// RemoteMachineConfigFilename.
        /// </summary>
        public void UploadFlashConfig(FlashMachineConfig config)
        {
            // remove GPIOG configs as they are set at spindle control setup

            var gpios = config?.Options?.FirstOrDefault(x => x.Key == "GPIOG");

            if (gpios != null)
                config.Options.Remove(gpios);

            var serialized = this.serializer_.SerializeObject(config);
            using (var sftpClient = new SftpClient(this.remoteSshInfo_))
            {
                sftpClient.Connect();
                using (var mem = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(serialized)))
                {
                    sftpClient.UploadFile(mem, this.RemoteMachineConfigFilename, null);
                }
                sftpClient.Disconnect();
            }
        }

        /// <summary>
        /// Only the staging copy is removed. The exit status is ignored, so a missing file does not
        /// throw.
        /// </summary>
        public void DeleteRemoteFlashConfig()
        {
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();

                sshClient
                    .CreateCommand($"sudo rm {ShellQuote(this.RemoteMachineConfigFilename)}")
                    .Execute();

                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Must follow UploadFlashConfig, because both the copy and the UUID lookup read
        /// RemoteMachineConfigFilename. On armv7l boards the file goes into the jffs2 flash
        /// partition mounted at /flash; on other boards it goes into the home directory. The UUID
        /// read from the file is then written into both ini files and into /etc/linuxcnc/mkuuid.
        /// Exit statuses are not checked.
        /// </summary>
        public void AssignRemoteFlashConfig()
        {
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();

                var archCommand = sshClient.CreateCommand($"uname -m");
                archCommand.Execute();
                // Both sides are upper-cased, making this a case-insensitive substring test on the
                // `uname -m` output.
                bool isBeagle = archCommand.Result.ToUpperInvariant().Contains("armv7l".ToUpperInvariant());

                if (isBeagle)
                {
                    // mount the on-board flash partition
                    sshClient
                        .CreateCommand($"sudo mount -t jffs2 {ShellQuote(this.RemoteConfigFlashDevice)} /flash")
                        .Execute();

                    // copy new config to flash
                    sshClient
                        .CreateCommand($"sudo cp {ShellQuote(this.RemoteMachineConfigFilename)} /flash/")
                        .Execute();

                    // unmount the on-board flash partition
                    sshClient
                        .CreateCommand("sudo umount /flash")
                        .Execute();
                }
                else
                {
                    // copy new config to mdadmn home dir
                    sshClient
                        .CreateCommand($"sudo cp {ShellQuote(this.RemoteMachineConfigFilename)} /home/mdadmn/")
                        .Execute();
                }

                // query this config for the uuid
                var uuidCmd = sshClient.CreateCommand($"sudo python2 /opt/scripts/boot/read-flash-uuid.py {ShellQuote(this.RemoteMachineConfigFilename)}");
                uuidCmd.Execute();
                // Trim drops the script's trailing newline, so the bare UUID is passed on.
                string mkuuid = uuidCmd.Result.Trim();

                // check and update the machinekit.ini files with the new mkuuids
                sshClient
                    .CreateCommand($"sudo python2 /opt/scripts/boot/mk-ini-check.py /etc/linuxcnc/machinekit.ini -u {ShellQuote(mkuuid)}")
                    .Execute();

                sshClient
                    .CreateCommand($"sudo python2 /opt/scripts/boot/mk-ini-check.py /home/mdadmn/machinekit/etc/linuxcnc/machinekit.ini -u {ShellQuote(mkuuid)}")
                    .Execute();

                // set the mkuid
                sshClient.CreateCommand($"echo {ShellQuote(mkuuid)} | sudo tee /etc/linuxcnc/mkuuid").Execute();

                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Starts the service that SynchronizeRemoteClock stops.
        /// </summary>
        public void RestartLauncherService()
        {
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();

                // start the firmware service
                sshClient.CreateCommand("sudo service mkl start").Execute();
                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Creates the trace directory owned by mdadmn with mode 0750. ExecuteChecked throws with
        /// the remote error text on a non-zero exit.
        /// </summary>
        public void PrepareTpShadowTraceDirectory()
        {
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();
                this.ExecuteChecked(
                    sshClient,
                    "sudo install -d -o mdadmn -g mdadmn -m 0750 -- /var/log/machinekit",
                    "Unable to prepare the trajectory shadow trace directory.",
                    TpShadowArmCommandTimeout);
                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Validates the paths, refuses to start while a prior plan or a loaded tp-shadow component
        /// remains, and checks that every input is readable. It then records the package identity
        /// and uploads the per-run launcher and configuration evidence. After that it loads the
        /// recorder, confirms it is OFF, raises the capture request and waits until both producers
        /// are capturing.
        /// </summary>
        public void StartAndArmTpShadow(TpShadowRunContext context)
        {
            if (context == null || string.IsNullOrWhiteSpace(context.ControllerNcPath))
                throw new ArgumentException("The exact controller NC path is required for trajectory capture.", nameof(context));
            // The main NC path comes first and duplicates are dropped. For example, main "/a" with
            // subroutines ["/b", "/a"] gives ["/a", "/b"].
            var paths = new[] { context.ControllerNcPath }
                .Concat(context.ControllerSubroutinePaths)
                .Distinct()
                .ToList();
            foreach (var path in paths)
                ValidateControllerPath(path);

            // The lock covers only this check. The plan is stored later, once the staging files
            // exist.
            lock (this.tpShadowSync_)
            {
                if (this.activeTpShadowRun_ != null)
                    throw new InvalidOperationException("The prior trajectory capture has not released its controller staging state.");
            }

            // The "N" format gives 32 hex digits with no hyphens, which fits file names.
            var runId = Guid.NewGuid().ToString("N");
            var plan = TpShadowRemoteRunPlan.Create(context, runId);
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            using (var sftpClient = new SftpClient(this.remoteSshInfo_))
            {
                sshClient.Connect();
                sftpClient.Connect();
                if (IsTpShadowArmed(sshClient))
                    throw new InvalidOperationException("A tp-shadow worker is already present; the prior run was not released.");
                // machine.ini must be readable too. A non-zero exit from `test -r` becomes an
                // exception naming the path.
                foreach (var path in paths.Concat(new[] { "/tmp/solsarel/machine/machine.ini" }))
                    this.ExecuteChecked(sshClient, $"test -r {ShellQuote(path)}", "A required trajectory evidence input is not readable: " + path, TpShadowStateCommandTimeout);

                plan.PackageIdentity = this.ResolveTpShadowPackageIdentity(sshClient);
                // UploadUniqueText refuses to overwrite, so a leftover file from a run with the
                // same path stops the start here.
                UploadUniqueText(sftpClient, plan.LauncherPath, MachineTpShadowConfig.GetPerRunLauncherFileContents(plan.ManifestPath, context.ControllerNcPath, plan.ConfigurationPath, plan.PackageIdentity));
                // The plan hashes each input it records through this callback, which reuses the
                // open SSH session.
                UploadUniqueText(sftpClient, plan.ConfigurationPath, plan.BuildConfigurationEvidence(path => GetRemoteSha256(sshClient, path)));
                // The plan is stored before the recorder loads. A failure in any later step
                // therefore leaves it active and blocks the next start until CancelTpShadow clears
                // it.
                lock (this.tpShadowSync_)
                    this.activeTpShadowRun_ = plan;

                // `loadusr -Wn tp-shadow` starts the launcher script with sh and waits until a HAL
                // component of that name exists.
                this.ExecuteChecked(
                    sshClient,
                    $"halcmd loadusr -Wn tp-shadow /bin/sh {ShellQuote(plan.LauncherPath)}",
                    "Unable to start the per-run trajectory shadow recorder.",
                    TpShadowArmCommandTimeout);
                // The fresh component must be in lifecycle state 0 with its request low before the
                // request is raised.
                RequireTpShadowOff(sshClient);
                this.ExecuteChecked(
                    sshClient,
                    "halcmd setp tp-shadow.capture-request 1",
                    "Unable to arm the trajectory shadow recorder.",
                    TpShadowArmCommandTimeout);
                WaitForTpShadowCapturing(sshClient);
            }
        }

        /// <summary>
        /// Returns AlreadyStopped when no component is loaded. Otherwise it lowers the request,
        /// waits up to 60 s for the component to exit, and confirms it is gone. The plan is left in
        /// place so CollectTpShadowEvidence can still use it.
        /// </summary>
        public TpShadowDisarmResult DisarmTpShadow()
        {
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();
                if (!IsTpShadowArmed(sshClient))
                    return TpShadowDisarmResult.AlreadyStopped;

                this.ExecuteChecked(
                    sshClient,
                    "halcmd setp tp-shadow.capture-request 0 && halcmd waitusr -i tp-shadow",
                    "Unable to disarm the trajectory shadow recorder.",
                    TpShadowDisarmCommandTimeout);
                if (IsTpShadowArmed(sshClient))
                    throw new InvalidOperationException("The trajectory shadow disarm command completed, but the tp-shadow HAL component is still present.");
                return TpShadowDisarmResult.Closed;
            }
        }

        /// <summary>
        /// A component still in OFF is unloaded directly. Otherwise the method tries a graceful
        /// close first and unloads if that fails. The plan is cleared only when no exception
        /// escapes.
        /// </summary>
        public void CancelTpShadow()
        {
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();
                if (IsTpShadowArmed(sshClient))
                {
                    if (IsTpShadowOff(sshClient))
                    {
                        this.ExecuteChecked(sshClient, "halcmd unloadusr tp-shadow && halcmd waitusr -i tp-shadow", "Unable to terminate the unarmed trajectory shadow recorder.", TpShadowStateCommandTimeout);
                    }
                    else
                    {
                        try
                        {
                            this.ExecuteChecked(
                                sshClient,
                                "halcmd setp tp-shadow.capture-request 0 && halcmd waitusr -i tp-shadow",
                                "Unable to close the trajectory shadow recorder.",
                                TpShadowDisarmCommandTimeout);
                        }
                        catch
                        {
                            // Any failure of the graceful close, including a timeout, falls back
                            // to this unload. A failure of the unload itself propagates.
                            this.ExecuteChecked(
                                sshClient,
                                "halcmd unloadusr tp-shadow",
                                "Unable to terminate the trajectory shadow recorder.",
                                TpShadowStateCommandTimeout);
                        }
                    }
                }
            }
            lock (this.tpShadowSync_)
                this.activeTpShadowRun_ = null;
        }

        /// <summary>
        /// Downloads each evidence file of the active plan (remote path Item1, local name Item2)
        /// and then deletes any staging files that still exist. FileMode.CreateNew makes an
        /// existing local file fail the collection before the staging files are removed.
        /// </summary>
        public void CollectTpShadowEvidence(string bundleDirectory, string captureId)
        {
            if (string.IsNullOrWhiteSpace(bundleDirectory))
                throw new ArgumentException("The local bundle directory is required.", nameof(bundleDirectory));
            if (string.IsNullOrWhiteSpace(captureId))
                throw new ArgumentException("The capture ID is required.", nameof(captureId));

            TpShadowRemoteRunPlan plan;
            lock (this.tpShadowSync_)
            {
                plan = this.activeTpShadowRun_ ?? throw new InvalidOperationException("No trajectory capture staging state is available.");
            }

            // Relative bundle directories resolve against the current directory. For example,
            // "out" with captureId "c1" becomes "<cwd>/out/c1.evidence".
            var evidenceDirectory = Path.Combine(Path.GetFullPath(bundleDirectory), captureId + ".evidence");
            Directory.CreateDirectory(evidenceDirectory);

            using (var sftpClient = new SftpClient(this.remoteSshInfo_))
            {
                sftpClient.Connect();
                foreach (var evidenceFile in plan.EvidenceFiles())
                {
                    using (var stream = new FileStream(Path.Combine(evidenceDirectory, evidenceFile.Item2), FileMode.CreateNew, FileAccess.Write, FileShare.Read))
                        sftpClient.DownloadFile(evidenceFile.Item1, stream, null);
                }
                foreach (var path in plan.StagingFiles())
                {
                    if (sftpClient.Exists(path))
                        sftpClient.DeleteFile(path);
                }
            }
            lock (this.tpShadowSync_)
            {
                // Clears the plan only if it is still the plan read above, so a plan stored
                // meanwhile is kept.
                if (ReferenceEquals(this.activeTpShadowRun_, plan))
                    this.activeTpShadowRun_ = null;
            }
        }

        /// <summary>
        /// Prints the lifecycle state and the capture request as two words. "0 FALSE" and "0 0" are
        /// both accepted because the request may print as a word or a number. Any other value, or a
        /// non-zero exit, throws with the value.
        /// </summary>
        private static void RequireTpShadowOff(SshClient client)
        {
            var state = client.CreateCommand("printf '%s %s' \"$(halcmd getp tp-shadow.lifecycle-state)\" \"$(halcmd getp tp-shadow.capture-request)\"");
            state.CommandTimeout = TpShadowStateCommandTimeout;
            state.Execute();
            var value = (state.Result ?? string.Empty).Trim();
            if (state.ExitStatus != 0 || !(string.Equals(value, "0 FALSE", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "0 0", StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("tp-shadow did not start in OFF with capture request low. Last state: " + value);
        }

        /// <summary>
        /// Finds tp-shadow on PATH. If dpkg knows the owning package, the result is
        /// "package=version"; otherwise it is "tp-shadow-sha256:" followed by the binary's hash. A
        /// missing executable exits 1, and a failed or empty result throws.
        /// </summary>
        private string ResolveTpShadowPackageIdentity(SshClient client)
        {
            const string script = "p=$(command -v tp-shadow) || exit 1; n=$(dpkg-query -S \"$p\" 2>/dev/null | head -n1 | cut -d: -f1); if [ -n \"$n\" ]; then dpkg-query -W -f='${Package}=${Version}' \"$n\"; else printf 'tp-shadow-sha256:%s' \"$(sha256sum \"$p\" | cut -d' ' -f1)\"; fi";
            var command = client.CreateCommand(script);
            command.CommandTimeout = TpShadowStateCommandTimeout;
            command.Execute();
            var result = (command.Result ?? string.Empty).Trim();
            if (command.ExitStatus != 0 || string.IsNullOrWhiteSpace(result))
                throw new InvalidOperationException("Unable to identify the installed tp-shadow package.");
            return result;
        }

        /// <summary>
        /// sha256sum prints "hash  path". The first token is the hash, and `--` stops option
        /// parsing for the quoted path.
        /// </summary>
        private static string GetRemoteSha256(SshClient client, string path)
        {
            var command = client.CreateCommand("sha256sum -- " + ShellQuote(path));
            command.CommandTimeout = TpShadowStateCommandTimeout;
            command.Execute();
            if (command.ExitStatus != 0 || string.IsNullOrWhiteSpace(command.Result))
                throw new InvalidOperationException("Unable to hash trajectory evidence input: " + path);
            return command.Result.Trim().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[0];
        }

        /// <summary>
        /// UTF8Encoding(false) writes no byte-order mark. The existence check keeps an existing
        /// staging file from being overwritten.
        /// </summary>
        private static void UploadUniqueText(SftpClient client, string path, string text)
        {
            if (client.Exists(path))
                throw new IOException("Trajectory capture staging path already exists: " + path);
            using (var stream = new MemoryStream(new System.Text.UTF8Encoding(false).GetBytes(text), writable: false))
                client.UploadFile(stream, path, null);
        }

        /// <summary>
        /// Accepts only non-blank absolute paths with no NUL character.
        /// </summary>
        private static void ValidateControllerPath(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !path.StartsWith("/", StringComparison.Ordinal) || path.IndexOf('\0') >= 0)
                throw new ArgumentException("Invalid controller evidence path: " + path);
        }

        /// <summary>
        /// POSIX single-quoting: each embedded quote closes the string, adds a double-quoted quote
        /// and reopens it. For example, it's becomes 'it'"'"'s'.
        /// </summary>
        private static string ShellQuote(string value) => "'" + value.Replace("'", "'\"'\"'") + "'";

        /// <summary>
        /// True when `halcmd show comp` succeeds and its output mentions tp-shadow, meaning the
        /// component is loaded, whatever its capture state.
        /// </summary>
        private static bool IsTpShadowArmed(SshClient client)
        {
            var command = client.CreateCommand("halcmd show comp tp-shadow");
            command.CommandTimeout = TpShadowStateCommandTimeout;
            command.Execute();
            return command.ExitStatus == 0 && command.Result.IndexOf("tp-shadow", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Same probe and accepted values as RequireTpShadowOff, but returns a bool instead of
        /// throwing.
        /// </summary>
        private static bool IsTpShadowOff(SshClient client)
        {
            var command = client.CreateCommand("printf '%s %s' \"$(halcmd getp tp-shadow.lifecycle-state)\" \"$(halcmd getp tp-shadow.capture-request)\"");
            command.CommandTimeout = TpShadowStateCommandTimeout;
            command.Execute();
            var value = (command.Result ?? string.Empty).Trim();
            return command.ExitStatus == 0 && (string.Equals(value, "0 FALSE", StringComparison.OrdinalIgnoreCase) || string.Equals(value, "0 0", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Polls every 100 ms until the state reads "2 TRUE TRUE" or "2 1 1": lifecycle 2 with both
        /// the task and the motion capture pins active. The do-while probes at least once, and the
        /// deadline is the 15 s arm timeout; on timeout it throws with the last state.
        /// </summary>
        private static void WaitForTpShadowCapturing(SshClient client)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            string lastState = string.Empty;
            do
            {
                var command = client.CreateCommand("printf '%s %s %s' \"$(halcmd getp tp-shadow.lifecycle-state)\" \"$(halcmd getp task.shadow.capture-active)\" \"$(halcmd getp motion.shadow.capture-active)\"");
                command.CommandTimeout = TpShadowStateCommandTimeout;
                command.Execute();
                lastState = (command.Result ?? string.Empty).Trim();
                if (command.ExitStatus == 0 && (string.Equals(lastState, "2 TRUE TRUE", StringComparison.OrdinalIgnoreCase) || string.Equals(lastState, "2 1 1", StringComparison.OrdinalIgnoreCase)))
                    return;
                System.Threading.Thread.Sleep(100);
            }
            while (stopwatch.Elapsed < TpShadowArmCommandTimeout);
            throw new InvalidOperationException("tp-shadow did not reach CAPTURING with both evidence producers active. Last state: " + lastState);
        }

        /// <summary>
        /// Runs a command with the given timeout. On a non-zero exit it throws, appending stderr,
        /// or stdout when stderr is blank. For example, stderr "x\n" gives "message x".
        /// </summary>
        private void ExecuteChecked(SshClient client, string commandText, string message, TimeSpan timeout)
        {
            var command = client.CreateCommand(commandText);
            command.CommandTimeout = timeout;
            command.Execute();
            if (command.ExitStatus != 0)
            {
                var detail = string.IsNullOrWhiteSpace(command.Error) ? command.Result : command.Error;
                throw new InvalidOperationException(message + (string.IsNullOrWhiteSpace(detail) ? string.Empty : " " + detail.Trim()));
            }
        }

        /// <summary>
        /// Keeps only the first backup, because the copy runs only when the config exists and no
        /// .bak does yet. The file name is the part after the last '/', so "/tmp/mconfig.json"
        /// becomes "mconfig.json". The `;` separators make umount run even if the mount or copy
        /// fails.
        /// </summary>
        public void BackupRemoteFlashConfig()
        {
            string remoteMachineConfigFile = this.RemoteMachineConfigFilename.Split('/').Last();
            using (var sshClient = new SshClient(this.remoteSshInfo_))
            {
                sshClient.Connect();
                var archCommand = sshClient.CreateCommand("uname -m");
                archCommand.Execute();
                bool isBeagle = archCommand.Result.ToUpperInvariant().Contains("armv7l".ToUpperInvariant());

                if (isBeagle)
                {
                    string remoteDevice = ShellQuote(this.RemoteConfigFlashDevice);
                    string flashFile = ShellQuote("/flash/" + remoteMachineConfigFile);
                    string flashBackup = ShellQuote("/flash/" + remoteMachineConfigFile + ".bak");
                    sshClient
                        .CreateCommand($"sudo mount -t jffs2 {remoteDevice} /flash; if [ -f {flashFile} ] && [ ! -f {flashBackup} ]; then sudo cp {flashFile} {flashBackup}; fi; sudo umount /flash")
                        .Execute();
                }
                else
                {
                    string homeFile = ShellQuote("/home/mdadmn/" + remoteMachineConfigFile);
                    string homeBackup = ShellQuote("/home/mdadmn/" + remoteMachineConfigFile + ".bak");
                    sshClient
                        .CreateCommand($"if [ -f {homeFile} ] && [ ! -f {homeBackup} ]; then sudo cp {homeFile} {homeBackup}; fi")
                        .Execute();
                }

                sshClient.Disconnect();
            }
        }

        /// <summary>
        /// Order matters: the assigned copy is backed up before anything changes, then the staging
        /// file is deleted, the new config uploaded, and finally copied and its UUID applied. Each
        /// step opens its own connection.
        /// </summary>
        public void SwapFlashConfig(FlashMachineConfig config)
        {
            this.BackupRemoteFlashConfig();
            this.DeleteRemoteFlashConfig();
            this.UploadFlashConfig(config);
            this.AssignRemoteFlashConfig();
        }
    }
}
