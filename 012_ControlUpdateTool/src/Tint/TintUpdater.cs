/*
 * Reads and changes TINT firmware version and gain values on a remote controller by running shell
 * and Python commands through an SSH command handler. Each TintCommand enters Execute, runs either
 * inline or on the thread pool, and reaches ExecuteInternal. ExecuteInternal stages helper scripts
 * and the chosen firmware file under the repository's local root, sets the remote clock,
 * synchronizes the repository and creates the btint overlay. It then runs one query or write
 * action, calls sync and removes the overlay. Results are stored in CurrentTintVersion and
 * CurrentTintGains, which raise change notifications. AvailableFirmwareVersions lists firmware
 * files found next to the executable at construction.
 */
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using ReactiveUI;
using System;
using System.Text;
using System.Threading.Tasks;
using System.IO;

namespace ControlUpdateTool.Tint
{
    /// <summary>
    /// State here is read and written both from callers and from thread-pool runs started by
    /// Execute, and this class takes no locks of its own.
    /// </summary>
    public class TintUpdater
        : ReactiveObject
        , ICommandHandler<TintCommand>
    {
        #region Fields

        private const string FIRMWARE_DIR = "tint_firmware";
        /// <summary>
        /// Resolved once per process from the application base directory. Only the constructor
        /// scans it.
        /// </summary>
        private static readonly string firmwareDirectoryPath_ = StringExtensions.NormalizeDirectory(AppDomain.CurrentDomain.BaseDirectory + "/" + FIRMWARE_DIR);

        private readonly ICommandHandler<ControlSshCommand> remoteHandler_;
        private readonly RemoteFileRepository remoteFileRepository_;
        private readonly string remoteBlPath_;
        private readonly string port_;
        /// <summary>
        /// Passed to ParseForKvp so each script output line is split at ':' into a key and a value.
        /// </summary>
        private readonly char[] bl_delim_array_ = new[] { ':' };

        /// <summary>
        /// Null until a version query succeeds. It is also set back to null when a query's output
        /// contains no 'version' key.
        /// </summary>
        private TintFirmwareFileDescriptor currentTintVersion_;
        private SourceList<TintFirmwareFileDescriptor> availableFirmwareVersions_ = new SourceList<TintFirmwareFileDescriptor>();

        /// <summary>
        /// Null until gains are first read. Every gain action replaces it with a fresh read-back
        /// from the device.
        /// </summary>
        private TintGainDescriptor currentTintGains_;

        #endregion

        #region Properties


        public IObservable<bool> EnabledObs => this.remoteHandler_.EnabledObs;
        public bool Enabled => this.remoteHandler_.Enabled;

        public TintFirmwareFileDescriptor CurrentTintVersion
        {
            get => this.currentTintVersion_;
            // RaiseAndSetIfChanged notifies observers only when the reference changes. When a
            // command runs asynchronously, this setter is called from a thread-pool thread.
            set => this.RaiseAndSetIfChanged(ref this.currentTintVersion_, value);
        }

        public TintGainDescriptor CurrentTintGains
        {
            get => this.currentTintGains_;
            set => this.RaiseAndSetIfChanged(ref this.currentTintGains_, value);
        }

        public IObservableList<TintFirmwareFileDescriptor> AvailableFirmwareVersions => this.availableFirmwareVersions_.AsObservableList();

        #endregion

        #region Constructors
        /// <summary>
        /// port defaults to "/dev/ttyS0" and is passed unchanged to every remote script invocation.
        /// </summary>
        public TintUpdater(ICommandHandler<ControlSshCommand> remoteHandler, RemoteFileRepository remoteFileRepository, string port = "/dev/ttyS0")
        {
            this.remoteHandler_ = remoteHandler ?? throw new ArgumentNullException(nameof(remoteHandler));
            this.remoteFileRepository_ = remoteFileRepository ?? throw new ArgumentNullException(nameof(remoteFileRepository));
            // Remote path of thc-bl.py. ExecuteInternal writes this file under the local root
            // before Synchronize, and the gain and firmware commands run it.
            this.remoteBlPath_ = StringExtensions.NormalizeFileSlashes(this.remoteFileRepository_.RemoteRoot.Path + "/thc-bl.py");
            this.port_ = port;

            // A missing directory leaves the list empty. Files are collected only here, so
            // firmware added later appears only in a new instance.
            if (Directory.Exists(firmwareDirectoryPath_))
            {
                var paths = Directory.GetFiles(firmwareDirectoryPath_, "burn_tint_*.henx");
                foreach (var path in paths)
                {
                    var desc = TintFirmwareFileDescriptor.CreateFromPath(path);
                    // Files for which CreateFromPath returns null are left out of the list.
                    if(desc != null)
                    {
                        this.availableFirmwareVersions_.Add(desc);
                    }
                }
            }
        }
        #endregion

        #region Methods


        public void Execute(TintCommand command)
        {
            // A null command throws at once, even when asynchronous execution would have been
            // requested.
            if (command == null) throw new ArgumentNullException(nameof(command));

            // With ExecuteAsync the call returns immediately and no task is handed back. Results
            // then surface only through the property change notifications.
            if (command.ExecuteAsync)
            {
                Task.Run(() =>
                {
                    this.ExecuteInternal(command);
                });
            }
            else
            {
                this.ExecuteInternal(command);
            }
        }

        private void ExecuteInternal(TintCommand command)
        {
            TintFirmwareFileDescriptor tintDesc = null;

            // Files written under the local root are addressed later by RemoteRoot plus the same
            // file name, so they must exist before Synchronize runs. Each helper file is written
            // only when absent, so an existing file is left unchanged.
            var localRepoPath = this.remoteFileRepository_.LocalRoot.Path;

            // Copy overlay file
            var overlayScriptLocalPath = StringExtensions.NormalizeFileSlashes(localRepoPath + "/tint_overlay.sh");
            if (!File.Exists(overlayScriptLocalPath))
            {
                File.WriteAllText(overlayScriptLocalPath, BashWriteOverlayPath.GetFileContents());
            }

            // Copy version query script
            var queryVersionLocalPath = StringExtensions.NormalizeFileSlashes(localRepoPath + "/thc-query-version.py");
            if (!File.Exists(queryVersionLocalPath))
            {
                File.WriteAllText(queryVersionLocalPath, PythonTintVersionCheck.GetFileContents());
            }

            // The firmware file is staged here, before Synchronize, so that DoTintUpdate finds it
            // under RemoteRoot. A missing or non-descriptor argument ends the command before any
            // remote step.
            if (command.CommandType == TintCommandType.UpdateTint || command.CommandType == TintCommandType.ForceUpdateTint)
            {
                tintDesc = command.Argument as TintFirmwareFileDescriptor;
                if (tintDesc == null) return;

                var remoteFilePath = StringExtensions.NormalizeFileSlashes(localRepoPath + "/" + Path.GetFileName(tintDesc.FilePath));
                // A file already present under the local root is not copied again.
                if (!File.Exists(remoteFilePath))
                {
                    File.Copy(tintDesc.FilePath, remoteFilePath, true);
                }
            }

            //Copy bootloader script
            var blLocalPath = StringExtensions.NormalizeFileSlashes(localRepoPath + "/thc-bl.py");
            if (!File.Exists(blLocalPath))
            {
                File.WriteAllText(blLocalPath, PythonTintBootloaderUpdate.GetFileContents());
            }

            // The remote clock is set from local UTC formatted with the invariant culture. If this
            // command fails, nothing else runs: there is no Synchronize, no overlay and no final
            // cleanup.
            var now = DateTime.UtcNow;
            var dateStr = now.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            
            var timeSetCommand = new ControlSshCommand("Setting remote clock", $"sudo timedatectl set-time '{dateStr}'", subsystem: false);
            this.remoteHandler_.Execute(timeSetCommand);
            if (!timeSetCommand.Success) { return; }

            this.remoteFileRepository_.Synchronize();


            // The results of the mkdir and the overlay script are not checked, so the requested
            // action runs even if either fails.
            var mkTintDirCmd = new ControlSshCommand("Enabling TINT communication", "sudo mkdir /sys/kernel/config/device-tree/overlays/btint", subsystem: false);
            this.remoteHandler_.Execute(mkTintDirCmd);

            var overlayScriptRemotePath = StringExtensions.NormalizeFileSlashes(this.remoteFileRepository_.RemoteRoot.Path + "/tint_overlay.sh");
            var enableOverlayCmd = new ControlSshCommand("Enabling TINT communication", $"bash {overlayScriptRemotePath}", subsystem: false);
            this.remoteHandler_.Execute(enableOverlayCmd);

            if (command.CommandType == TintCommandType.QueryVersion)
            {
                this.CurrentTintVersion = this.QueryVersion();
            }
            else if (command.CommandType == TintCommandType.QueryGains)
            {
                this.CurrentTintGains = this.QueryGains();
            }
            else if (command.CommandType == TintCommandType.AssignFirmwareGains)
            {
                var tintGains = command.Argument as TintGainPair;
                // A non-TintGainPair argument returns here, after the overlay was enabled, so the
                // closing sync and overlay removal do not run. The same holds for
                // AssignBackupGains below.
                if (tintGains == null) return;

                this.CurrentTintGains = this.AssignFirmwareGains(tintGains);
            }
            else if (command.CommandType == TintCommandType.RestoreGainsFromBackup)
            {
                // Passing null makes AssignFirmwareGains send --forcegains instead of explicit b
                // and m values.
                this.CurrentTintGains = this.AssignFirmwareGains(null);
            }
            else if (command.CommandType == TintCommandType.AssignBackupGains)
            {
                var tintGains = command.Argument as TintGainPair;
                if (tintGains == null) return;

                this.CurrentTintGains = this.AssignBackupGains(tintGains);
            }
            else if (command.CommandType == TintCommandType.ForceUpdateTint)
            {
                this.DoTintUpdate(tintDesc);
            }
            else if (command.CommandType == TintCommandType.UpdateTint)
            {
                // Example: when no version is known, the device is queried first. If it reports
                // the same version as tintDesc, nothing is written. If the query returns null or
                // the versions differ, DoTintUpdate writes the firmware. ForceUpdateTint skips
                // this comparison.
                if (this.CurrentTintVersion == null)
                {
                    this.CurrentTintVersion = this.QueryVersion();
                }
                
                if(this.currentTintVersion_ == null || !tintDesc.VersionsEqual(this.currentTintVersion_))
                {
                    this.DoTintUpdate(tintDesc);
                }
            }
            
            // Runs after every action that reaches this point, whatever the outcome of the
            // action's own commands, since those outcomes are not checked.
            var syncCommand = new ControlSshCommand("Synchronizing files", "sudo sync", subsystem: false);
            this.remoteHandler_.Execute(syncCommand);

            // Removes the btint overlay directory created before the action.
            var unloadCommand = new ControlSshCommand("Disabling TINT communication", "sudo rmdir /sys/kernel/config/device-tree/overlays/btint", false, 0, false, false);
            this.remoteHandler_.Execute(unloadCommand);
        }


        #region Individual Command Handlers

        /// <summary>
        /// Builds a [GAIN] section with Unix line endings. For example, B=0.5 and M=1.2 give the
        /// lines "[GAIN]", "b = 0.5" and "m = 1.2". The numbers are formatted with the current
        /// culture.
        /// </summary>
        private TintGainDescriptor AssignBackupGains(TintGainPair gains)
        {
            var backGainName = "gain.bak";
            var sb = new StringBuilder();
            sb.AppendUnixLine("[GAIN]");
            sb.AppendUnixLine($"b = {gains.B}");
            sb.AppendUnixLine($"m = {gains.M}");

            File.WriteAllText(this.remoteFileRepository_.LocalRoot.Path + "/" + backGainName, sb.ToString());

            // This second Synchronize is needed so the remote cp finds gain.bak under RemoteRoot.
            this.remoteFileRepository_.Synchronize();

            var cpCmd = new ControlSshCommand("Copying new gain file", "sudo cp " + this.remoteFileRepository_.RemoteRoot.Path + "/" + backGainName + " /home/svcuser/", subsystem: false);
            this.remoteHandler_.Execute(cpCmd);

            // Returns a fresh read-back, so the result shows what the script reports rather than
            // the requested values.
            return this.QueryGains();
        }
        
        private TintGainDescriptor AssignFirmwareGains(TintGainPair gains)
        {
            // For example, B=0.5 and M=1.2 give "... --assigngains --b 0.5 --m 1.2", while null
            // gives "... --assigngains --forcegains".
            var commandStr = $"python {this.remoteBlPath_} --port {this.port_} --assigngains ";
            if(gains == null)
            {
                commandStr += "--forcegains";
            }
            else
            {
                commandStr += $"--b {gains.B} --m {gains.M}";
            }
            var assignCommand = new ControlSshCommand("Assigning Firmware Gains", commandStr, subsystem: false);
            this.remoteHandler_.Execute(assignCommand);
            return this.QueryGains();
        }

        private TintFirmwareFileDescriptor QueryVersion()
        {
            var versionScriptPath = StringExtensions.NormalizeFileSlashes(this.remoteFileRepository_.RemoteRoot.Path + "/thc-query-version.py");
            var versionCommand = new ControlSshCommand("Querying TINT Version", $"python {versionScriptPath} {port_}", subsystem: false);
            remoteHandler_.Execute(versionCommand);


            // The first line whose key matches "version" decides the result, and later lines are
            // ignored. Output without such a line returns null.
            foreach (var line in versionCommand.Output)
            {
                var opt_kvp = StringExtensions.ParseForKvp(line, bl_delim_array_);
                if (opt_kvp == null) continue;
                if (opt_kvp.Value.Key.CompareLowerNoWhitespace("version"))
                {
                    return TintFirmwareFileDescriptor.CreateFromQuery(opt_kvp.Value.Value);
                }
            }

            return null;
        }

        private TintGainDescriptor QueryGains()
        { 
            var gainsCommand = new ControlSshCommand("Querying Saved Gains", "python " + this.remoteBlPath_ + " --port " + port_ + " --printgain", subsystem: false);
            remoteHandler_.Execute(gainsCommand);

            // Any gain the script does not report stays 0. For example, output without a back_b
            // line yields a backup b of 0.
            double gf_m = 0;
            double gf_b = 0;
            double gb_m = 0;
            double gb_b = 0;

            foreach (var line in gainsCommand.Output)
            {
                var opt_kvp = StringExtensions.ParseForKvp(line, bl_delim_array_);
                if (opt_kvp == null) continue;

                // try double
                double d = -1;
                // A value that fails double.TryParse (current culture) is skipped and the earlier
                // value is kept. When a key appears twice, the later parsable value wins.
                if (opt_kvp.Value.Key.CompareLowerNoWhitespace("firm_b"))
                {
                    if (double.TryParse(opt_kvp.Value.Value, out d))
                    {
                        gf_b = d;
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (opt_kvp.Value.Key.CompareLowerNoWhitespace("firm_m"))
                {
                    if (double.TryParse(opt_kvp.Value.Value, out d))
                    {
                        gf_m = d;
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (opt_kvp.Value.Key.CompareLowerNoWhitespace("back_b"))
                {
                    if (double.TryParse(opt_kvp.Value.Value, out d))
                    {
                        gb_b = d;
                    }
                    else
                    {
                        continue;
                    }
                }
                else if (opt_kvp.Value.Key.CompareLowerNoWhitespace("back_m"))
                {
                    if (double.TryParse(opt_kvp.Value.Value, out d))
                    {
                        gb_m = d;
                    }
                    else
                    {
                        continue;
                    }
                }
            }

            var backupGains = new TintGainPair(b: gb_b, m: gb_m);
            var firmwareGains = new TintGainPair(b: gf_b, m: gf_m);
            return new TintGainDescriptor(firmwareGains, backupGains);
        }

        private void DoTintUpdate(TintFirmwareFileDescriptor descriptor)
        {
            // Only the file name of the local firmware path is reused. This relies on
            // ExecuteInternal having staged that file and called Synchronize first.
            var tintPath = StringExtensions.NormalizeFileSlashes(this.remoteFileRepository_.RemoteRoot.Path + "/" + Path.GetFileName(descriptor.FilePath));
            var updateCommand = new ControlSshCommand("Updating TINT Firmware", "python " + this.remoteBlPath_ + " --port " + port_ + " --firmware " + tintPath, subsystem: false);
            remoteHandler_.Execute(updateCommand);
            
            // Re-reads the version after writing, so CurrentTintVersion shows what the device
            // reports. It becomes null if the output has no version.
            this.CurrentTintVersion = this.QueryVersion();
        }

        #endregion
        #endregion
    }
}
