/*
 * Pushes EtherCAT slave firmware to a remote controller over SSH. The constructor loads a firmware
 * list from slave_firmware.json beside the application. Each run copies the listed files into the
 * repository's local root, sets the remote clock, synchronizes the repository, asks the ethercat
 * tool which slaves are present, and pairs each reported slave with the first matching firmware
 * entry. Matched slaves are then updated one after another, and the first failed copy, BOOT
 * transition or write ends the run, so later slaves are left untouched.
 */
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using Solsarel.Core.Command;
using Solsarel.Core.Files;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ControlUpdateTool.Control
{
    public class EthercatUpdater : ReactiveObject, ICommandHandler<EthercatMasterCommand>
    {

        const string FIRMWARE_DIR = "ethercat_firmware";
        const string FIRMWARE_LIST_FILENAME = "slave_firmware.json";

        /// <summary>
        /// Resolved once per process from the application base directory. Both the firmware list
        /// and each entry's LocalFilePath are read relative to it.
        /// </summary>
        static readonly string firmwareDirectoryPath_ = $"{AppDomain.CurrentDomain.BaseDirectory}/{FIRMWARE_DIR}".NormalizeDirectory();

        private readonly IObjectSerializer serializer_;
        private readonly ICommandHandler<ControlSshCommand> remoteHandler_;
        private readonly RemoteFileRepository remoteFileRepository_;

        /// <summary>
        /// Availability mirrors the SSH handler, so this updater is enabled exactly when that
        /// handler is.
        /// </summary>
        public IObservable<bool> EnabledObs => remoteHandler_.EnabledObs;
        public bool Enabled => remoteHandler_.Enabled;


        /// <summary>
        /// Filled only by the constructor. It stays empty when the directory, the list file or the
        /// deserialized list is missing; a run then still sets the clock and synchronizes, but
        /// finds nothing to update.
        /// </summary>
        private List<EthercatSlaveFileDescriptor> fileSystemSlaveFirmwareVersions_ = new List<EthercatSlaveFileDescriptor>();

        public EthercatUpdater(ICommandHandler<ControlSshCommand> remoteHandler, RemoteFileRepository remoteFileRepository, IObjectSerializer serializer)
        {
            remoteHandler_ = remoteHandler ?? throw new ArgumentNullException(nameof(remoteHandler));
            remoteFileRepository_ = remoteFileRepository ?? throw new ArgumentNullException(nameof(remoteFileRepository));
            serializer_ = serializer ?? throw new ArgumentNullException(nameof(serializer));

            //Read and parse the files in the firmware directory
            string firmwareListPath = firmwareDirectoryPath_ + $"/{FIRMWARE_LIST_FILENAME}";

            if (Directory.Exists(firmwareDirectoryPath_) && File.Exists(firmwareListPath))
            {
                string json = File.ReadAllText(firmwareListPath);
                // A null result is ignored, and null entries are skipped later by the copy loop in
                // ExecuteInternal.
                var firmwareDescriptors = serializer_.Deserialize<List<EthercatSlaveFileDescriptor>>(json);
                if (firmwareDescriptors is not null)
                {
                    foreach (var fd in firmwareDescriptors)
                    {
                        fileSystemSlaveFirmwareVersions_.Add(fd);
                    }

                }
            }
        }

        /// <summary>
        /// One matched slave: its bus position from the enumeration output, the state text it
        /// reported, and the firmware entry chosen for it.
        /// </summary>
        class EthercatSlaveDescriptor
        {
            public EthercatSlaveFileDescriptor CompatibleFirmware { get; set; }
            public int Position { get; set; }
            public string CurrentState { get; set; }
        }

        public void Execute(EthercatMasterCommand command)
        {
            if (command is null) throw new ArgumentNullException(nameof(command));

            // Async mode is fire-and-forget: Execute returns at once, and the caller gets neither
            // completion nor exceptions from the background run.
            if (command.ExecuteAsync)
            {
                Task.Run(() =>
                {
                    ExecuteInternal(command);
                });
                return;
            }
            ExecuteInternal(command);
        }

        /// <summary>
        /// Wraps a value in single quotes for the remote shell and rewrites each embedded quote as
        /// '\'' so it closes, escapes and reopens the quoting, e.g. it's becomes 'it'\''s'. Null or
        /// empty input returns an empty string, so that argument drops out of the command.
        /// </summary>
        static string QuoteShellArgument(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return "'" + value.Replace("'", "'\\''") + "'";
        }

        void ExecuteInternal(EthercatMasterCommand command)
        {
            string localRoot = remoteFileRepository_.LocalRoot.Path ?? "";
            string remoteRoot = remoteFileRepository_.RemoteRoot.Path ?? "";

            //Create the local directory that is synchronized to the remote directory
            Directory.CreateDirectory(localRoot);

            //Copy the relevant ethercat firmware to sync to the remote directory
            foreach (var fileDescriptor in fileSystemSlaveFirmwareVersions_)
            {
                if (string.IsNullOrEmpty(fileDescriptor?.LocalFilePath)) continue;
                if (string.IsNullOrEmpty(fileDescriptor?.DeviceId)) continue;

                FileInfo fi = new FileInfo(fileDescriptor.LocalFilePath);

                string sourceFileWithDirectory = $"{firmwareDirectoryPath_}/{fileDescriptor.LocalFilePath}".NormalizeFileSlashes();
                // Only the file name is kept at the destination. Entries in subfolders land flat
                // in the local root, and two entries with the same file name overwrite each other,
                // with the later one winning.
                string destinationFileWithDirectory = $"{localRoot}/{fi.Name}".NormalizeFileSlashes();
                // A missing source file is skipped without error, but its entry stays in the list
                // used for matching slaves.
                if (File.Exists(sourceFileWithDirectory))
                {
                    File.Copy(sourceFileWithDirectory, destinationFileWithDirectory, true);
                }
            }

            //Set the remote time
            string utcDateString = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            // The remote clock is set from this machine's UTC time in a fixed, culture-independent
            // format.
            string command_string = $"sudo timedatectl set-time '{utcDateString}'";

            ControlSshCommand setTimeCmd = new ControlSshCommand("Setting remote clock", command_string, false, 0, false, true);
            remoteHandler_.Execute(setTimeCmd);
            // A failed clock update returns here, before Synchronize and before any slave step
            // runs.
            if (!setTimeCmd.Success) return;


            //Synchronize the firmware files
            remoteFileRepository_.Synchronize();

            //Check what slaves are active (and also wait for a second to give them time to initialize)
            ControlSshCommand getSlavesCmd = new ControlSshCommand("Querying active slaves", $"sudo ethercat slaves && sleep 1", false, 0, false, true);
            // The listing's success flag is not checked. Each line of Output goes to
            // EnumerateSlaves as one candidate slave row.
            remoteHandler_.Execute(getSlavesCmd);
            List<string> reportingSlaves = getSlavesCmd.Output;

            List<EthercatSlaveDescriptor> slavesToUpdate = EnumerateSlaves(fileSystemSlaveFirmwareVersions_, reportingSlaves);


            foreach (var slave in slavesToUpdate)
            {
                // The file is addressed by the same bare name the local copy used.
                // EthercatFilename, when set, only renames it under /tmp for the write.
                FileInfo fi = new FileInfo(slave.CompatibleFirmware.LocalFilePath);
                string ethercatFilename = fi.Name;
                if (!string.IsNullOrEmpty(slave.CompatibleFirmware.EthercatFilename))
                {
                    ethercatFilename = slave.CompatibleFirmware.EthercatFilename;
                }


                //Copy the updated firmware file to the ethercat folder to use for foe_write
                //Note that the tmp directory is hard-coded
                ControlSshCommand copyCmd = new ControlSshCommand($"Copying slave {slave.Position} file", $"cp {remoteRoot}/{QuoteShellArgument(fi.Name)} /tmp/{QuoteShellArgument(ethercatFilename)}", false, 0, false, true);
                remoteHandler_.Execute(copyCmd);
                // A failure here, in BOOT or in the write returns immediately, so slaves later in
                // the list are not attempted.
                if (!copyCmd.Success) return;

                if (slave.CompatibleFirmware.RequiresBoot)
                {
                    //Move the slave to the 'BOOT' state to write the new firmware to it
                    ControlSshCommand bootCmd = new ControlSshCommand($"Moving slave {slave.Position} to BOOT", $"sudo ethercat state -p{slave.Position} boot", false, 0, false, true);
                    remoteHandler_.Execute(bootCmd);
                    if (!bootCmd.Success) return;
                }

                // Runs from /tmp so the tool finds the file by its bare ethercat name. An empty
                // password quotes to nothing and is dropped from the command.
                ControlSshCommand fileWriteCmd = new ControlSshCommand($"Writing firmware to slave {slave.Position}", $"cd /tmp && sudo ethercat foe_write -p{slave.Position} {QuoteShellArgument(ethercatFilename)} {QuoteShellArgument(slave.CompatibleFirmware.FoePassword)}", false, 0, false, true);

                remoteHandler_.Execute(fileWriteCmd);
                if (!fileWriteCmd.Success) return;

                if (slave.CompatibleFirmware.RequiresBootToInit)
                {
                    //Move the slave out of boot mode into the init mode
                    ControlSshCommand initializeCmd = new ControlSshCommand($"Moving slave {slave.Position} to INIT", $"sudo ethercat state -p{slave.Position} init", false, 0, false, true);
                    // Unlike the earlier steps, the INIT result is not checked, so the wait and
                    // the next slave follow even if it fails.
                    remoteHandler_.Execute(initializeCmd);
                }

                //Some slaves take longer than others to update after the foe_write command completes, may have to wait/retry for some period of time 
                ControlSshCommand waitForFirmwareCmd = new ControlSshCommand($"Waiting for slave to update...", string.Empty, true, slave.CompatibleFirmware.RebootDelaySeconds * 1000, false, true);
                remoteHandler_.Execute(waitForFirmwareCmd);


            }

        }

        /// <summary>
        /// Turns the tool's slave listing into update targets in listing order. Slaves with no
        /// matching firmware entry are left out, and each slave gets only the first matching entry.
        /// </summary>
        List<EthercatSlaveDescriptor> EnumerateSlaves(List<EthercatSlaveFileDescriptor> firmwareDescriptors, IEnumerable<string> reportingSlaves)
        {
            List<EthercatSlaveDescriptor> slavesToUpdate = new List<EthercatSlaveDescriptor>();
            foreach (string slave in reportingSlaves)
            {
                //Example output:
                //0  0:0  PREOP  +  EL2022
                //1  0:1  BOOT     EL2008 EL2008 Bootloader
                //2  0:2  INIT     EL2004 EL2004 Bootstrap

                string[] splitStr = slave.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);



                // Shorter lines are skipped. For the first example row the tokens are 0, 0:0,
                // PREOP, +, EL2022, giving Position 0, state PREOP and id EL2022. In the BOOT row
                // the last token is Bootloader, which becomes the id. int.Parse throws on a
                // non-numeric first token, ending the run.
                if (splitStr.Length >= 5) //the slave string should only be of this length if enumerated properly
                {
                    EthercatSlaveDescriptor slaveDescriptor = new EthercatSlaveDescriptor();
                    slaveDescriptor.Position = int.Parse(splitStr[0]);
                    slaveDescriptor.CurrentState = splitStr[2];

                    string idpair = splitStr[splitStr.Length - 1];

                    if (idpair.Contains(':'))
                    {
                        //the ethercat enumeration tool ALSO has identified the manufacturer id
                        //The idpair should be in the following format:  0000014:12c
                        string[] strs = idpair.Split(new char[] { ':' });
                        if (strs.Length == 2)
                        {
                            // Both parts are upper-cased and compared with the upper-cased
                            // ManufacturerId and DeviceId, e.g. 0000014:12c looks for 0000014 and
                            // 12C.
                            string manid = strs[0].Trim().ToUpperInvariant();
                            string devid = strs[1].Trim().ToUpperInvariant();

                            // A manufacturer part containing 0X is never matched.
                            if (!manid.Contains("0x".ToUpperInvariant()))
                            {
                                var match = firmwareDescriptors.FirstOrDefault(x => x.ManufacturerId.ToUpperInvariant() == manid && x.DeviceId.ToUpperInvariant() == devid);
                                if (match is not null)
                                {
                                    slaveDescriptor.CompatibleFirmware = match;
                                    slavesToUpdate.Add(slaveDescriptor);
                                }

                            }

                        }

                    }
                    else
                    {
                        //Match the enumerated device id to our firmware list
                        var match = firmwareDescriptors.FirstOrDefault(x => x.DeviceId.ToUpperInvariant() == idpair.ToUpperInvariant());
                        // Without a colon, only the last token is compared with DeviceId, ignoring
                        // manufacturer and case.
                        if (match is not null)
                        {
                            slaveDescriptor.CompatibleFirmware = match;
                            slavesToUpdate.Add(slaveDescriptor);
                        }

                    }

                }
            }
            return slavesToUpdate;
        }


    }
}
