/*
 * Runs ControlUpdater, TintUpdater, EthercatUpdater, AutoUpdateVm and RemoteFlashHandler against
 * the SSH controller that ControllerStandIn reaches. An UpdateToolRig, new for each test, sets the
 * version the controller reports, fills the firmware catalogs and records the shell commands sent.
 * Afterwards the tests read the device's files over SFTP. The Collection attribute puts every test
 * in one xUnit collection, so they run one after another on the single device. Automatic updates
 * are watched with WaitUntil until AutoUpdateText starts with "Update complete" or "ERROR".
 */
using System.Linq;
using ControlUpdateTool;
using ControlUpdateTool.Control;
using ControlUpdateTool.Flash;
using ControlUpdateTool.Tint;
using Solsarel.Cnc.Machine.Launching;
using Xunit;

namespace Solsarel.Tests.UpdateTool
{
    /// <summary>
    /// The update tool's jobs on the SSH controller stand-in (one device, so one test at a time).
    /// </summary>
    [Collection(nameof(ControllerStandIn))]
    public sealed class UpdateJobTests : System.IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own rig, and Dispose disposes
        /// it afterwards.
        /// </summary>
        private readonly UpdateToolRig rig_ = new UpdateToolRig();

        public void Dispose() => rig_.Dispose();

        [Fact]
        public void ControllerVersionIsQueriedAndFirmwareWrittenAndReadBack()
        {
            // The controller reports 1.0.0 on aarch64, and the catalog offers 2.1.0 for both
            // aarch64 and x86_64.
            rig_.SetControllerVersion(new VersionTuple(1, 0, 0), "aarch64");
            rig_.ControlCatalog((new ControlFirmwareDescriptor(new VersionTuple(2, 1, 0), null, "aarch64"), false),
                (new ControlFirmwareDescriptor(new VersionTuple(2, 1, 0), null, "x86_64"), false));
            var updater = new ControlUpdater(rig_.Handler, rig_.Repository, rig_.Serializer);

            // executeAsync false makes the query finish before the asserts read the version.
            updater.Execute(new ControlCommand(ControlCommandType.QueryVersion, executeAsync: false));

            Assert.Equal("1.0.0 (aarch64)", updater.CurrentControllerVersion.VersionString);
            // Only the firmware for the controller's architecture is offered.
            var firmware = Assert.Single(updater.AvailableControlVersions.Items);
            Assert.Equal("aarch64", firmware.ControlFirmwareConfig.Architecture);

            // Installs the single offered firmware, after which the version reads 2.1.0 and the
            // device's package list names it.
            updater.Execute(new ControlCommand(ControlCommandType.InstallDebPkgs, firmware, executeAsync: false));

            Assert.Equal("2.1.0 (aarch64)", updater.CurrentControllerVersion.VersionString);
            Assert.Contains("solsarel-control 2.1.0 aarch64", ControllerStandIn.Get("/var/lib/controller/dpkg/installed"));
            // The config the update places in /tmp must end up unchanged in /opt.
            Assert.Equal(ControllerStandIn.Get("/tmp/control.json"), ControllerStandIn.Get("/opt/control.json"));
        }

        [Fact]
        public void AutomaticUpdateRunsControllerThenTorchInterfaceThenEthercat()
        {
            rig_.SetControllerVersion(new VersionTuple(1, 0, 0), "aarch64");
            // One EL7031 slave at position 0 in PREOP, for the EtherCAT step to find.
            ControllerStandIn.Put("/var/lib/controller/ethercat/slaves", "0  0:0  PREOP  +  EL7031\n");
            rig_.ControlCatalog((new ControlFirmwareDescriptor(new VersionTuple(2, 1, 0), new VersionTuple(1, 4, 0), "aarch64"), false));
            rig_.TintFirmware("burn_tint_1_4.henx");
            rig_.EthercatCatalog(new EthercatSlaveFileDescriptor("2", "EL7031", null, new VersionTuple(1, 2, 0), "el7031_1_2.efw", null, false, false, 0));
            var auto = Start(out var controller);

            ControllerStandIn.WaitUntil(() => auto.AutoUpdateText?.StartsWith("Update complete") == true || auto.AutoUpdateText?.StartsWith("ERROR") == true, "the update to end");

            Assert.StartsWith("Update complete", auto.AutoUpdateText);
            Assert.Equal("2.1.0 (aarch64)", controller.CurrentControllerVersion.VersionString);
            Assert.Equal("1.4", ControllerStandIn.Get("/var/lib/controller/tint/version").Trim());
            Assert.Equal("el7031_1_2.efw", ControllerStandIn.Get("/var/lib/controller/ethercat/slave0.foe"));
            var commands = rig_.Commands;
            // Index of the first recorded command containing part, or -1. The assert needs the
            // dpkg install to have run and to precede the firmware burn, which must precede
            // foe_write. It prints all commands if not.
            int Step(string part) => commands.FindIndex(c => c.Contains(part));
            Assert.True(0 <= Step("dpkg -i") && Step("dpkg -i") < Step("--firmware") && Step("--firmware") < Step("foe_write"), string.Join("\n", commands));
        }

        [Fact]
        public void AutomaticUpdateGivesUpAfterThreeControllerAttempts()
        {
            rig_.SetControllerVersion(new VersionTuple(1, 0, 0), "aarch64");
            rig_.ControlCatalog((new ControlFirmwareDescriptor(new VersionTuple(2, 1, 0), new VersionTuple(1, 4, 0), "aarch64"), true));
            rig_.TintFirmware("burn_tint_1_4.henx");
            var auto = Start(out var controller);

            ControllerStandIn.WaitUntil(() => auto.AutoUpdateText?.StartsWith("ERROR") == true, "the update to fail");

            Assert.StartsWith("ERROR: Failed to apply control update", auto.AutoUpdateText);
            // The archive is unpacked once per attempt, so three unpacks mean three attempts
            // before giving up.
            Assert.Equal(3, rig_.Commands.Count(c => c.Contains("tar -xvzf")));
            // After the controller step fails, the torch interface script is never run.
            Assert.DoesNotContain(rig_.Commands, c => c.Contains("thc-bl.py"));
            Assert.Equal("1.0.0 (aarch64)", controller.CurrentControllerVersion.VersionString);
        }

        /// <summary>
        /// The automatic tab as the tool starts it with autofw=: the controller's version read
        /// first, the firmware chosen, the update started.
        /// </summary>
        private AutoUpdateVm Start(out ControlUpdater controller)
        {
            // Handed out so the tests can read the controller version after the update.
            controller = new ControlUpdater(rig_.Handler, rig_.Repository, rig_.Serializer);
            var auto = new AutoUpdateVm(rig_.Common, controller,
                new TintUpdater(rig_.Handler, rig_.Repository, @"/dev/ttyS0"),
                new EthercatUpdater(rig_.Handler, rig_.Repository, rig_.Serializer));
            // The version must be read before choosing, since only firmware for the reported
            // architecture is offered.
            controller.Execute(new ControlCommand(ControlCommandType.QueryVersion, executeAsync: false));
            // Single requires the catalog to offer exactly one firmware for that architecture.
            auto.SelectedFirmwareVersion = controller.AvailableControlVersions.Items.Single();
            auto.AutoUpdate();
            return auto;
        }

        [Fact]
        public void TorchInterfaceGainsAreQueriedAndAssigned()
        {
            // The board's current gains are the files b and m, which QueryGains reads.
            ControllerStandIn.Put("/var/lib/controller/tint/b", "0.5");
            ControllerStandIn.Put("/var/lib/controller/tint/m", "0.02");
            var tint = new TintUpdater(rig_.Handler, rig_.Repository, @"/dev/ttyS0");

            tint.Execute(new TintCommand(TintCommandType.QueryGains, null, false));

            Assert.Equal((0.5, 0.02), (tint.CurrentTintGains.FirmwareGains.B, tint.CurrentTintGains.FirmwareGains.M));

            // TintGainPair is built with named m and b, while the asserts list (B, M), so 1.25 is
            // B and 0.04 is M.
            tint.Execute(new TintCommand(TintCommandType.AssignFirmwareGains, new TintGainPair(m: 0.04, b: 1.25), false));

            Assert.Equal((1.25, 0.04), (tint.CurrentTintGains.FirmwareGains.B, tint.CurrentTintGains.FirmwareGains.M));
            // The gains first read were kept as the backup.
            Assert.Equal((0.5, 0.02), (tint.CurrentTintGains.BackupFileGains.B, tint.CurrentTintGains.BackupFileGains.M));

            // A new backup is where the board's script reads it, and restoring loads it.
            tint.Execute(new TintCommand(TintCommandType.AssignBackupGains, new TintGainPair(m: 0.03, b: 2.5), false));
            // Restoring loads the backup assigned just before, so B and M become 2.5 and 0.03.
            tint.Execute(new TintCommand(TintCommandType.RestoreGainsFromBackup, null, false));

            Assert.Equal((2.5, 0.03), (tint.CurrentTintGains.FirmwareGains.B, tint.CurrentTintGains.FirmwareGains.M));
        }

        [Fact]
        public void EthercatFirmwareIsWrittenToEachMatchingSlave()
        {
            // Three slaves: an EL7031, one listed as vendor:product 0000014:12c, and an EK1100
            // that no catalog entry covers.
            ControllerStandIn.Put("/var/lib/controller/ethercat/slaves",
                "0  0:0  PREOP  +  EL7031\n1  0:1  PREOP  +  0000014:12c\n2  0:2  PREOP  +  EK1100\n");
            // The second entry names the product "12C", while the slave list says "12c", and slave
            // 1 still matches.
            rig_.EthercatCatalog(
                new EthercatSlaveFileDescriptor("2", "EL7031", null, new VersionTuple(1, 2, 0), "el7031_1_2.efw", null, true, true, 0),
                new EthercatSlaveFileDescriptor("0000014", "12C", "1234abcd", new VersionTuple(3, 0, 0), "drives/drive_3_0.efw", "app.efw", false, false, 0));
            var ethercat = new EthercatUpdater(rig_.Handler, rig_.Repository, rig_.Serializer);

            // executeAsync false, so all writes are done before the files are read.
            ethercat.Execute(new EthercatMasterCommand(EthercatMasterCommandType.UpdateSlaves, false));

            string State(string file) => ControllerStandIn.Get("/var/lib/controller/ethercat/" + file)?.Trim();
            // Splits each slave line on spaces, picks the line whose first token is the position,
            // and returns the third token, the state.
            string SlaveState(string position) => State("slaves").Split('\n')
                .Select(line => line.Split(' ', System.StringSplitOptions.RemoveEmptyEntries)).Single(t => t[0] == position)[2];
            // Slave 0 by its name, written in BOOT and left in INIT.
            Assert.Equal(("el7031_1_2.efw", "el7031_1_2.efw"), (State("slave0.foe"), State("slave0.name")));
            Assert.Equal("INIT", SlaveState("0"));
            // Slave 1 by vendor and product, under the catalog's file name and password.
            Assert.Equal(("drives/drive_3_0.efw", "app.efw", "1234abcd"), (State("slave1.foe"), State("slave1.name"), State("slave1.pass")));
            Assert.Equal("PREOP", SlaveState("1"));
            // No catalog entry matches the EK1100, so nothing is written for slave 2.
            Assert.Null(State("slave2.foe"));
        }

        [Fact]
        public void FlashIsPreparedOnce()
        {
            var flash = new RemoteFlashHandler(rig_.Handler);

            flash.Execute(new PrepareFlashCommand());

            // FlashConfigured turns true once preparation ends, which WaitUntil polls for up to 60
            // seconds.
            ControllerStandIn.WaitUntil(() => flash.FlashConfigured, "the flash to be prepared");
            Assert.Equal("jffs2", ControllerStandIn.Get("/var/lib/controller/flash/mtd0.fs")?.Trim());
            Assert.NotNull(ControllerStandIn.Get("/tmp/mconfig.json"));

            // Prepared flash (its marker is there) is not erased again.
            ControllerStandIn.Run("rm /var/lib/controller/flash/mtd0.fs");
            // Only mtd0.fs was deleted and the marker remains, so a second handler must find the
            // flash prepared and not write mtd0.fs again.
            var again = new RemoteFlashHandler(rig_.Handler);
            again.Execute(new PrepareFlashCommand());
            ControllerStandIn.WaitUntil(() => again.FlashConfigured, "the flash to be found prepared");
            Assert.Null(ControllerStandIn.Get("/var/lib/controller/flash/mtd0.fs"));
        }
    }
}
