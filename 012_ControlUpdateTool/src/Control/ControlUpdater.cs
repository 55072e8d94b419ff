/*
 * Installs firmware packages and updates the flash configuration on a remote controller by running
 * SSH commands. Files are staged in a local mirror directory that RemoteFileRepository
 * synchronizes with a remote root. At construction it loads the list of packaged firmware from
 * packages.json in a directory beside the application. Every command run by Execute first disables
 * NTP, sets the remote clock and reads the remote flash config, then branches to a flash upload, a
 * package install or a plain version refresh. After a refresh it publishes
 * CurrentControllerVersion and, on the first refresh only, filters the packaged firmware by the
 * controller's architecture into AvailableControlVersions.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Files;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Reactive;
using System.Reactive.Linq;
using DynamicData;
using DynamicData.Binding;
using DynamicData.Aggregation;

using ReactiveUI;

namespace ControlUpdateTool.Control
{
    public class ControlUpdater : ReactiveObject, ICommandHandler<ControlCommand>
    {
        #region data

        /// <summary>
        /// Subdirectory of the application base directory that holds firmware archives and their
        /// list file.
        /// </summary>
        private const string FIRMWARE_DIR = "control_firmware";
        private const string FIRMWARE_LIST_FILENAME = "packages.json";
        /// <summary>
        /// Version descriptor file name. It is used in the local mirror, the remote root, /opt and
        /// /tmp on the device.
        /// </summary>
        private const string REMOTE_VERSION_FILENAME = "control.json";
        /// <summary>
        /// Flash config file name. It is also read from /tmp/mconfig.json on the device.
        /// </summary>
        private const string REMOTE_CONFIG_FILENAME = "mconfig.json";

        private const string PRE_SCRIPT_FILENAME = "pre.sh";
        private const string POST_SCRIPT_FILENAME = "post.sh";

        /// <summary>
        /// Block device mounted as a jffs2 file system at /flash when uploading the flash config to
        /// a non-x86_64 controller.
        /// </summary>
        private const string ARM_REMOTE_FLASH_CONFIG_DEVICE = "/dev/mtdblock0";
        /// <summary>
        /// Computed once per process from the application base directory, so every instance shares
        /// the same firmware location.
        /// </summary>
        private static readonly string firmwareDirectoryPath_ = (AppDomain.CurrentDomain.BaseDirectory +
            @"/" + FIRMWARE_DIR).NormalizeDirectory();

        #endregion //data

        #region construction

        /// <summary>
        /// A missing firmware directory, a missing list file or a null deserialization result
        /// leaves the packaged list empty. Exceptions from reading or deserializing the file
        /// propagate out of the constructor.
        /// </summary>
        public ControlUpdater(
            ICommandHandler<ControlSshCommand> remoteHandler,
            RemoteFileRepository remoteFileRepository,
            IObjectSerializer serializer)
        {
            if (remoteHandler == null)
            {
                throw new ArgumentNullException(nameof(remoteHandler));
            }
            remoteHandler_ = remoteHandler;

            if (remoteFileRepository == null)
            {
                throw new ArgumentNullException(nameof(remoteFileRepository));
            }
            remoteFileRepository_ = remoteFileRepository;

            if (serializer == null)
            {
                throw new ArgumentNullException(nameof(serializer));
            }
            serializer_ = serializer;

            // load the firmware list of file-system based firmwares 
            var fileSystemFirmwares = firmwareDirectoryPath_ + @"/" + FIRMWARE_LIST_FILENAME;
            if (Directory.Exists(firmwareDirectoryPath_) && File.Exists(fileSystemFirmwares))
            {
                var firmwareContents = File.ReadAllText(fileSystemFirmwares);

                var fileContents = serializer_.Deserialize<List<ControlFileDescriptor>>(firmwareContents);

                if (fileContents != null)
                {
                    foreach (var item in fileContents)
                    {
                        fileSystemControlVersions_.Add(item);
                    }
                }
            }
        }

        #endregion construction

        #region ICommandHandler<ControlCommand>

        /// <summary>
        /// Throws on a null command. With ExecuteAsync set, the work runs on a thread-pool task
        /// that nobody awaits, so the caller gets no completion or error signal. Otherwise the work
        /// blocks the calling thread.
        /// </summary>
        public void Execute(ControlCommand command)
        {
            if (command == null)
            {
                throw new ArgumentNullException(nameof(command));
            }

            if (command.ExecuteAsync)
            {
                Task.Run(() => { ExecuteInternal(command); });
                return;
            }

            ExecuteInternal(command);
        }

        #endregion //ICommandHandler<ControlCommand>

        #region private methods
        /// <summary>
        /// Runs the whole command sequence, with each step issued in order through remoteHandler_.
        /// Most failures end the method with a plain return, leaving the properties as they were at
        /// that point.
        /// </summary>
        private void ExecuteInternal(ControlCommand command)
        {
            ControlFileDescriptor updateDescriptor = null;

            // The same control.json as seen locally and on the device. A file written at the local
            // path reaches the remote path only after Synchronize.
            var mirrorPackagePath = remoteFileRepository_.LocalRoot.Path + @"/" + REMOTE_VERSION_FILENAME;
            var remotePackagePath = remoteFileRepository_.RemoteRoot.Path + @"/" + REMOTE_VERSION_FILENAME;

            // Commands without a descriptor get an empty architecture. For example, "armhf" gives
            // the directory "debs_armhf", while no descriptor gives "debs_".
            var architecture = command.UpdatePackageDescriptor?.ControlFirmwareConfig?.Architecture ?? string.Empty;

            // create a directory to hold the contents of the debs we will route to the machine
            var sshDebPackagePath = remoteFileRepository_.LocalRoot.Path + @"/debs_" + architecture;
            var remoteDebPackagePath = remoteFileRepository_.RemoteRoot.Path + @"/debs_" + architecture;

            var preUpdateScriptPresent = false;
            var postUpdateScriptPresent = false;
            var rebootRequired = false;
            // True only for the "x86_64" architecture. It adds the ethercat cleanup and forces a
            // reboot after the install.
            var armFlash = architecture == "x86_64";

            // The staging directory is created for every command type. It is deleted only at the
            // end of a package install.
            if (!Directory.Exists(sshDebPackagePath))
            {
                Directory.CreateDirectory(sshDebPackagePath);
            }

            if (command.CommandType == ControlCommandType.InstallDebPkgs)
            {
                updateDescriptor = command.UpdatePackageDescriptor;

                // An install without an archive path returns before any remote command is sent.
                if(string.IsNullOrEmpty(updateDescriptor?.ArchiveFilePath))
                {
                    return;
                }

                var zip = new FileInfo(updateDescriptor.ArchiveFilePath);

                // The archive path is relative to the firmware directory. The archive is copied
                // into the local staging directory, overwriting any earlier copy. A missing
                // archive is skipped silently and the install steps still run.
                var fileSystemPackageFile = (firmwareDirectoryPath_ +
                   @"/" + updateDescriptor.ArchiveFilePath).NormalizeFileSlashes();

                var mirrorPackageFile = (sshDebPackagePath + @"/" + zip.Name).NormalizeFileSlashes();

                if (File.Exists(fileSystemPackageFile))
                {
                    File.Copy(fileSystemPackageFile, mirrorPackageFile, true);
                }
            }

            // disable the stupid ntp service that likes to update the date/time
            // without telling us that adjustd the clock and kicked linuxcnc frozen.
            var ntpCommand = new ControlSshCommand("Disabling NTP", "sudo timedatectl set-ntp false");
            // The result of this step is not checked.
            remoteHandler_.Execute(ntpCommand);

            // set the remote date and time, which linuxcnc needs
            var time = System.DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
            var dateTimeCommand = new ControlSshCommand("Setting remote clock", $"sudo timedatectl set-time '{time}'");
            remoteHandler_.Execute(dateTimeCommand);

            // A failed clock set aborts every command type, including a plain version query.
            if (!dateTimeCommand.Success)
            {
                return;
            }

            // The output lines are joined with no separator before parsing. Unparsable output sets
            // the config to null, while a failed command keeps the previous value.
            var flashConfigCommand = new ControlSshCommand("Querying flash config", "cat /tmp/mconfig.json && sleep 1");
            remoteHandler_.Execute(flashConfigCommand);

            if (flashConfigCommand.Success)
            {
                var flashConfig = new StringBuilder();

                foreach (var line in flashConfigCommand.Output)
                {
                    flashConfig.Append(line);
                }

                try
                {
                    CurrentFlashConfig = serializer_.Deserialize<FlashMachineConfig>(flashConfig.ToString());
                }
                catch
                {
                    CurrentFlashConfig = null;
                }
            }

            // A flash upload returns here, so it skips Synchronize and the version refresh at the
            // end.
            if (command.CommandType == ControlCommandType.UpdateFlashMachineConfig)
            {
                UploadFlashConfiguration(command.NewConfig);

                return;
            }

            // Pushes the staged archive to the remote staging directory before it is extracted
            // there.
            remoteFileRepository_.Synchronize();

            if (command.CommandType == ControlCommandType.InstallDebPkgs)
            {
                // stop mdadmn service so we don't zap, or installs, files we're using
                var threadCommand = new ControlSshCommand("Disabling linger", "sudo loginctl disable-linger mdadmn");
                remoteHandler_.Execute(threadCommand);

                if (!threadCommand.Success)
                {
                    return;
                }

                // Refreshes the version from the device before the install changes anything.
                UpdateCurrentVersion(mirrorPackagePath);
                var zip = new FileInfo(updateDescriptor.ArchiveFilePath);
                var remoteFileSystemPackageFile = (remoteDebPackagePath + @"/" + zip.Name).NormalizeFileSlashes();

                // --strip-components 1 drops the archive's top-level directory, so the .deb files
                // and scripts land directly in the remote staging directory.
                var installCommand = new ControlSshCommand("Installing packages",
                    $"sudo tar -xvzf {remoteFileSystemPackageFile} -C {remoteDebPackagePath} --strip-components 1");
                remoteHandler_.Execute(installCommand);

                if (!installCommand.Success)
                {
                    return;
                }

                // ethercat has "drifted" so we need to clear it to prevent uninstall/reinstall errors now
                if (armFlash)
                {
                    // The second command carries no shell text, only the 15000 value and a flag,
                    // and is shown as waiting for the network device.
                    var networkCommand = new ControlSshCommand("Stopping ethercat service", "sudo service ethercat stop", false, 0, true, false);
                    remoteHandler_.Execute(networkCommand);

                    networkCommand = new ControlSshCommand("Waiting for network device", string.Empty, true, 15000);
                    remoteHandler_.Execute(networkCommand);

                    var ethercatCheck = new ControlSshCommand("Checking for ethercat package", "dpkg --list | grep '*etherlab*' | awk '{print $2 }' | sort -V");
                    remoteHandler_.Execute(ethercatCheck);

                    // When dpkg lists no etherlab package, the loose ethercat files are removed by
                    // hand. The chain of && stops at the first rm that fails.
                    if (ethercatCheck.Output.Count == 0)
                    {
                        var ethercatCommand = new ControlSshCommand("Deleting old configuration file",
                            @"sudo rm /usr/local/bin/ethercat && sudo rm /usr/local/lib/libeth* && sudo rm /lib/systemd/system/ethercat.service && sudo rm /usr/local/sbin/ethercatctl && sudo rm /usr/local/include/ec* && sudo rm /usr/local/lib/systemd/system/ethercat.service && sudo rm /etc/ethercat.conf");
                        remoteHandler_.Execute(ethercatCommand);
                    }
                }

                var ensureCommand = new ControlSshCommand("Checking for scripts", $"ls {remoteDebPackagePath}");

                // Repeats with no limit until the listing succeeds, so an unreachable device keeps
                // this thread in the loop.
                do
                {
                    remoteHandler_.Execute(ensureCommand);
                }
                while (!ensureCommand.Success);

                // Matching is by substring over the listing lines. Any line containing
                // "linux-image" marks a kernel package and requires a reboot.
                if (FileIsInResponse(PRE_SCRIPT_FILENAME, ensureCommand.Output))
                {
                    preUpdateScriptPresent = true;
                }

                if (FileIsInResponse(POST_SCRIPT_FILENAME, ensureCommand.Output))
                {
                    postUpdateScriptPresent = true;
                }

                if (KernelPackageIsInResponse(ensureCommand.Output))
                {
                    rebootRequired = true;
                }

                if (preUpdateScriptPresent)
                {
                    var preupdateCommand = new ControlSshCommand("Running preupdate script", $"sudo sh {remoteDebPackagePath}/{PRE_SCRIPT_FILENAME}");
                    remoteHandler_.Execute(preupdateCommand);
                }

                // Piping yes answers any dpkg prompts. Every .deb file in the staging directory is
                // installed in one call.
                var installDebCommand = new ControlSshCommand("Installing packages", $"yes | sudo dpkg -i {remoteDebPackagePath}/*.deb");
                remoteHandler_.Execute(installDebCommand);

                // The post-install script, the version mirroring and the UUID steps run only when
                // dpkg succeeded. The serial, udev, sync, cleanup and reboot steps below run
                // either way.
                if (installDebCommand.Success)
                {
                    // not necessary for control package, but useful for future updates and debugging

                    if (postUpdateScriptPresent)
                    {
                        var postupdateCommand = new ControlSshCommand("Running postupdate script", $"sudo sh {remoteDebPackagePath}/{POST_SCRIPT_FILENAME}");
                        remoteHandler_.Execute(postupdateCommand);
                    }

                    // mirror the state to the remote device and to our local cached file
                    var mirrorContent = serializer_.SerializeObject(updateDescriptor.ControlFirmwareConfig);
                    // CRLF is converted to LF so the file written for the Linux device has Unix
                    // line endings.
                    mirrorContent = mirrorContent.Replace("\r\n", "\n");
                    File.WriteAllText(mirrorPackagePath, mirrorContent);

                    remoteFileRepository_.Synchronize();

                    // wait a couple of seconds for remote file system to settle down
                    var syncCommand = new ControlSshCommand("Synchronizing files", string.Empty, true, 2000);
                    remoteHandler_.Execute(syncCommand);

                    // we update firmware version, but don't want to reboot yet
                    var copyVersionCommand = new ControlSshCommand("Copying firmware info", $"sudo cp {remotePackagePath} /opt/{REMOTE_VERSION_FILENAME}");
                    remoteHandler_.Execute(copyVersionCommand);

                    var copyTempVersionCommand = new ControlSshCommand("Copying firmware info", $"sudo cp {remotePackagePath} /tmp/{REMOTE_VERSION_FILENAME}");
                    remoteHandler_.Execute(copyTempVersionCommand);

                    var uuidCheckCommand = new ControlSshCommand("Validating UUID Settings", "sudo python2 /opt/scripts/boot/read-flash-uuid.py /tmp/mconfig.json");
                    remoteHandler_.Execute(uuidCheckCommand);

                    // An empty or whitespace result skips the three ini and mkuuid steps.
                    var uuid = uuidCheckCommand.Response.Trim();

                    if (!string.IsNullOrWhiteSpace(uuid))
                    {
                        var ini1Command = new ControlSshCommand("Validating UUID Settings", $"sudo python2 /opt/scripts/boot/mk-ini-check.py /etc/linuxcnc/machinekit.ini -u {uuid}");
                        remoteHandler_.Execute(ini1Command);

                        var ini2Command = new ControlSshCommand("Validating UUID Settings", $"sudo python2 /opt/scripts/boot/mk-ini-check.py /home/mdadmn/machinekit/etc/linuxcnc/machinekit.ini -u {uuid}");
                        remoteHandler_.Execute(ini2Command);

                        var configCommand = new ControlSshCommand("Validating UUID Settings", $"echo '{uuid}' | sudo tee /etc/linuxcnc/mkuuid");
                        remoteHandler_.Execute(configCommand);
                    }
                }

                var serialCommand = new ControlSshCommand("Ensuring dialout group", $"sudo usermod -aG dialout $USER");
                remoteHandler_.Execute(serialCommand);

                // Gives every ttyUSB device mode 0666.
                var usbSerialCommand = new ControlSshCommand("Make sure UDEV rule exists",
                    $"echo 'KERNEL==\"ttyUSB[0-9]*\",MODE=\"0666\"' | sudo tee /etc/udev/rules.d/50-usbserial.rules");
                remoteHandler_.Execute(usbSerialCommand);

                // ensure the disk is in sync after all this foolishness
                var syncDiskCommand = new ControlSshCommand("Synchronizing files", $"sudo sync", false, 0, false, false);
                remoteHandler_.Execute(syncDiskCommand);

                // The local staging directory is removed after each install, so the next command
                // recreates it empty.
                if (Directory.Exists(sshDebPackagePath))
                {
                    Directory.Delete(sshDebPackagePath, true);
                }

                // The wait command after the reboot carries the 120000 value.
                if (rebootRequired || armFlash)
                {
                    var rebootCommand = new ControlSshCommand("Rebooting device", $"sudo reboot", false, 0, true, false);
                    remoteHandler_.Execute(rebootCommand);

                    var networkCommand = new ControlSshCommand("Waiting for remote device to restart", string.Empty, true, 120000);
                    remoteHandler_.Execute(networkCommand);
                }

                // if we've updated kernel, we need remove the old ones
                if (rebootRequired)
                {
                    var uuCommand = new ControlSshCommand("Querying active kernel", $"sudo uname -r");

                    // Repeats with no limit until uname succeeds, which covers the device still
                    // coming back after the reboot.
                    do
                    {
                        remoteHandler_.Execute(uuCommand);
                    }
                    while (!uuCommand.Success);

                    // Only the first output line is used as the running kernel release.
                    var activeKernel = uuCommand.Output[0];

                    var listCommand = new ControlSshCommand("Listing kernel images", $"dpkg --list | grep 'linux-image' | awk '{{print $2 }}' | sort -V");

                    remoteHandler_.Execute(listCommand);

                    var linuxHeadersListCommand = new ControlSshCommand("Listing kernel images", $"dpkg --list | grep 'linux-headers' | awk '{{print $2 }}' | sort -V");

                    remoteHandler_.Execute(linuxHeadersListCommand);

                    var deleteList = new List<string>();

                    foreach (var item in listCommand.Output)
                    {
                        // With active kernel A, "linux-image-A" is kept, while "linux-image-B" is
                        // purged along with any header package containing "linux-headers-B". When
                        // A has no "dbg" in it, any image containing "dbg" is purged even if it
                        // matches A.
                        if (!item.Contains(activeKernel) || (!activeKernel.Contains("dbg") && item.Contains("dbg")))
                        {
                            deleteList.Add(item);

                            foreach (var headers in linuxHeadersListCommand.Output)
                            {
                                if (headers.Contains(item.Replace("image", "headers")))
                                {
                                    deleteList.Add(headers);
                                }
                            }
                        }
                    }

                    if (deleteList.Count > 0)
                    {
                        // Joins the packages into one space-separated list so they are purged in a
                        // single dpkg call.
                        var installList = new StringBuilder();

                        foreach (var dir in deleteList)
                        {
                            installList.Append(dir + " ");
                        }

                        var deleteCommand = new ControlSshCommand("Deleting old kernel packages", $"sudo dpkg --purge {installList.ToString()}");
                        remoteHandler_.Execute(deleteCommand);
                    }
                }
            }

            // sync down any new files (the vesa device config for example)
            // files should be there when we actually command the device differently
            remoteFileRepository_.Synchronize();

            // the remote device may have changed, so update the current version when done
            UpdateCurrentVersion(mirrorPackagePath);
        }

        /// <summary>
        /// Reads /tmp/control.json from the device and joins its lines with "\n". An empty, failed
        /// or unparsable read falls back to a descriptor with 0.0.0 for both versions and the
        /// architecture reported by uname -m. The architecture is empty if that command also fails.
        /// The result is published as CurrentControllerVersion with an empty archive path, and then
        /// the available list is built.
        /// </summary>
        private void UpdateCurrentVersion(string mirrorControlVersionPath)
        {
            ControlFirmwareDescriptor controlDescriptor = null;

            var descriptorCommand = new ControlSshCommand("Copying descriptor info", $"sudo cat /tmp/{REMOTE_VERSION_FILENAME}");
            remoteHandler_.Execute(descriptorCommand);

            var descriptorContents = string.Empty;

            if (descriptorCommand.Success)
            {
                foreach (var line in descriptorCommand.Output)
                {
                    descriptorContents += line + "\n";
                }
            }

            if (!string.IsNullOrEmpty(descriptorContents))
            {
                try
                {
                    controlDescriptor = serializer_.Deserialize<ControlFirmwareDescriptor>(descriptorContents);
                }
                catch
                {
                    controlDescriptor = null;
                }
            }

            if ((object)controlDescriptor == null)
            {
                // file descriptor created, only the architecture matters, because it's used to determine which
                // firmwares may be applied to this device
                var simulatedCommand = new ControlSshCommand("Getting architecture info", $"sudo uname -m");
                remoteHandler_.Execute(simulatedCommand);

                var simulatedResponse = string.Empty;

                if (simulatedCommand.Success)
                {
                    simulatedResponse = simulatedCommand.Output[0];
                }

                controlDescriptor = new ControlFirmwareDescriptor(
                        new VersionTuple(0, 0, 0),
                        new VersionTuple(0, 0, 0),
                        simulatedResponse);
            }

            // A new instance each time. ControlFileDescriptor shown here does not override Equals,
            // so the change is always raised.
            CurrentControllerVersion = new ControlFileDescriptor(controlDescriptor, string.Empty);

            // determine the filtered list of available control firmwares
            InitializeAvailableFirmware();
        }

        /// <summary>
        /// Removes the "GPIOG" option, writes the config to the local mirror and synchronizes it.
        /// It then copies the file to /tmp on the device and to a permanent location chosen by the
        /// current controller's architecture, and finally refreshes the UUID settings. No step's
        /// Success is checked.
        /// </summary>
        private void UploadFlashConfiguration(FlashMachineConfig config)
        {
            // because the control doesn't have any other serial devices, it doesn't have a
            // config for the GPIO daemon, so the config doesn't exist - this will break the 
            // controller, so we'll be a nice guy and do it for them.
            var gpioGoKvp = config?.Options?.FirstOrDefault(x => x.Key == "GPIOG");

            if (gpioGoKvp != null)
            {
                config?.Options.Remove(gpioGoKvp);
            }

            var mirrorConfigPath = remoteFileRepository_.LocalRoot.Path + @"/" + REMOTE_CONFIG_FILENAME;
            var remoteConfigPath = remoteFileRepository_.RemoteRoot.Path + @"/" + REMOTE_CONFIG_FILENAME;

            // mirror the state to the remote device and to our local cached file
            var mirrorContent = serializer_.SerializeObject(config);

            File.WriteAllText(mirrorConfigPath, mirrorContent);

            remoteFileRepository_.Synchronize();

            // we update flash configuration, but don't want to reboot yet
            var copyConfigCommand = new ControlSshCommand("Copying firmware info", $"sudo cp {remoteConfigPath} /tmp/{REMOTE_CONFIG_FILENAME}");

            remoteHandler_.Execute(copyConfigCommand);

            // x86_64 keeps the config in /home/mdadmn/. Other architectures mount the flash device
            // on /flash, copy the file there, then unmount it.
            if (CurrentControllerVersion.ControlFirmwareConfig.Architecture == "x86_64")
            {
                var copyRemoteConfigCommand = new ControlSshCommand("Copying flash config to permanent location",
                        $"sudo cp {remoteConfigPath} /home/mdadmn/");

                remoteHandler_.Execute(copyRemoteConfigCommand);
            }
            else
            {
                var mountCommand = new ControlSshCommand("Mounting flash device", $"sudo mount -t jffs2 {ARM_REMOTE_FLASH_CONFIG_DEVICE} /flash");

                remoteHandler_.Execute(mountCommand);

                var copyRemoteConfigCommand = new ControlSshCommand("Copying flash config to permanent location",
                        $"sudo cp {remoteConfigPath} /flash/");

                remoteHandler_.Execute(copyRemoteConfigCommand);

                var unmountCommand = new ControlSshCommand("Mounting flash device", $"sudo umount /flash");

                remoteHandler_.Execute(unmountCommand);
            }

            var uuidCheckCommand = new ControlSshCommand("Validating UUID Settings", "sudo python2 /opt/scripts/boot/read-flash-uuid.py /tmp/mconfig.json");

            remoteHandler_.Execute(uuidCheckCommand);

            // Uses the first output line, trimmed. No output or a blank line skips the three ini
            // and mkuuid steps.
            if (uuidCheckCommand.Output.Count > 0)
            {
                var uuid = uuidCheckCommand.Output[0].Trim();

                if (!string.IsNullOrWhiteSpace(uuid))
                {
                    var ini1Command = new ControlSshCommand("Validating UUID Settings", $"sudo python2 /opt/scripts/boot/mk-ini-check.py /etc/linuxcnc/machinekit.ini -u {uuid}");
                    remoteHandler_.Execute(ini1Command);

                    var ini2Command = new ControlSshCommand("Validating UUID Settings", $"sudo python2 /opt/scripts/boot/mk-ini-check.py /home/mdadmn/machinekit/etc/linuxcnc/machinekit.ini -u {uuid}");
                    remoteHandler_.Execute(ini2Command);

                    var configCommand = new ControlSshCommand("Validating UUID Settings", $"echo '{uuid}' | sudo tee /etc/linuxcnc/mkuuid");
                    remoteHandler_.Execute(configCommand);
                }
            }

            // update the in-memory config
            CurrentFlashConfig = config;
        }

        /// <summary>
        /// Builds the available list only once per updater instance. Later version refreshes do not
        /// filter it again, even if the architecture changes. If no current descriptor exists on
        /// that first call, the list stays empty and is never rebuilt.
        /// </summary>
        private void InitializeAvailableFirmware()
        {
            if (initialized_)
            {
                return;
            }

            // from the configuration package, get the firmware version
            // the configuration on the firmware is not currently matter, only architecture
            initialized_ = true;

            availableControlVersions_.Clear();
            // The list is filled inside one Edit, so subscribers get the additions as a single
            // change set. Packaged entries without a firmware config are skipped. Architectures
            // are compared with CompareLowerNoWhitespace.
            availableControlVersions_.Edit(innerlist =>
            {
                foreach (var item in fileSystemControlVersions_)
                {
                    if ((object)item.ControlFirmwareConfig != null)
                    {
                        if ((object)CurrentControllerVersion?.ControlFirmwareConfig != null &&
                            item.ControlFirmwareConfig.Architecture.CompareLowerNoWhitespace(
                                CurrentControllerVersion.ControlFirmwareConfig.Architecture))
                        {
                            innerlist.Add(item);
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Case-sensitive substring search over each listing line.
        /// </summary>
        private bool FileIsInResponse(string filename, IEnumerable<string> responses)
        {
            foreach (var response in responses)
            {
                if (response.Contains(filename))
                {
                    return true;
                }
            }

            return false;
        }

        private bool KernelPackageIsInResponse(IEnumerable<string> responses)
        {
            foreach (var response in responses)
            {
                if (response.Contains("linux-image"))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion private methods

        #region properties

        /// <summary>
        /// Passes through the SSH handler's enabled state, which the view model uses to gate its
        /// commands.
        /// </summary>
        public IObservable<bool> EnabledObs
        {
            get
            {
                return remoteHandler_.EnabledObs;
            }
        }

        public bool Enabled
        {
            get
            {
                return remoteHandler_.Enabled;
            }
        }

        public ControlFileDescriptor CurrentControllerVersion
        {
            get
            {
                return currentControllerVersion_;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref currentControllerVersion_, value);
            }
        }

        public FlashMachineConfig CurrentFlashConfig
        {
            get
            {
                return currentFlashConfig_;
            }
            set
            {
                this.RaiseAndSetIfChanged(ref currentFlashConfig_, value);
            }
        }

        /// <summary>
        /// Each read returns a new read-only observable view over the same source list.
        /// </summary>
        public IObservableList<ControlFileDescriptor> AvailableControlVersions
        {
            get
            {
                return availableControlVersions_.AsObservableList();
            }
        }

        #endregion properties

        #region fields

        /// <summary>
        /// Packaged firmware read once at construction, before any architecture filtering.
        /// </summary>
        private readonly List<ControlFileDescriptor> fileSystemControlVersions_ = new List<ControlFileDescriptor>();
        private SourceList<ControlFileDescriptor> availableControlVersions_ = new SourceList<ControlFileDescriptor>();
        private readonly ICommandHandler<ControlSshCommand> remoteHandler_;
        private readonly RemoteFileRepository remoteFileRepository_;
        private readonly IObjectSerializer serializer_;
        /// <summary>
        /// Set on the first call to InitializeAvailableFirmware and never cleared.
        /// </summary>
        private bool initialized_ = false;

        private ControlFileDescriptor currentControllerVersion_;
        private FlashMachineConfig currentFlashConfig_;

        #endregion fields
    }
}
