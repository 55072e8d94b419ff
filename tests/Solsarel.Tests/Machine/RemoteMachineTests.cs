/*
 * Runs RemoteMachine against the ControllerStandIn SSH controller: it reads the control firmware
 * descriptor from a JSON file and swaps the flash machine configuration twice. After the second
 * swap the live file holds the second record, the backup file holds the first, and the machine
 * UUID file holds the new UUID. The test seeds and then inspects files by path on the controller.
 */
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Launching;
using Solsarel.Core;
using Solsarel.Tests.UpdateTool;
using Xunit;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// RemoteMachine's flash configuration and firmware descriptor over SSH and SFTP, on the SSH
    /// controller stand-in (an armv7l controller, whose flash is the jffs2 partition).
    /// </summary>
    [Collection(nameof(ControllerStandIn))]
    public class RemoteMachineTests
    {
        [Fact]
        public void FlashConfigIsSwappedKeepingTheFirstAsBackup_AndTheFirmwareDescriptorRead()
        {
            ControllerStandIn.Reset();
            var serializer = new JsonObjectSerializer();
            ControllerStandIn.Put("/tmp/control.json", serializer.SerializeObject(
                new ControlFirmwareDescriptor(new VersionTuple(2, 1, 0), new VersionTuple(1, 4, 0), "armv7l")));
            var machine = new RemoteMachine(ControllerStandIn.Login(), serializer);

            var firmware = machine.QueryControlConfig();

            // VersionsEqual is given a null architecture, so only the two version tuples are
            // compared; architecture is checked separately.
            Assert.True(firmware.VersionsEqual(new ControlFirmwareDescriptor(new VersionTuple(2, 1, 0), new VersionTuple(1, 4, 0), null)));
            Assert.Equal("armv7l", firmware.Architecture);

            var first = new FlashMachineConfig("uuid-1", "PLASMA", "M-1", "C-1", new[] { new ConfigKvp("THC", "1") });
            machine.SwapFlashConfig(first);
            var second = new FlashMachineConfig("uuid-2", "PLASMA", "M-1", "C-1", new[] { new ConfigKvp("THC", "2"), new ConfigKvp("GPIOG", "7") });
            machine.SwapFlashConfig(second);

            // GPIOG is left to the spindle set-up.
            Assert.Equal(new FlashMachineConfig("uuid-2", "PLASMA", "M-1", "C-1", new[] { new ConfigKvp("THC", "2") }), machine.QueryRemoteFlashConfig());
            Assert.Equal("uuid-2", serializer.Deserialize<FlashMachineConfig>(ControllerStandIn.Get("/var/lib/controller/flash/mtd0/mconfig.json")).Uuid);
            // The first record survives as the .bak file after the second swap.
            Assert.Equal("uuid-1", serializer.Deserialize<FlashMachineConfig>(ControllerStandIn.Get("/var/lib/controller/flash/mtd0/mconfig.json.bak")).Uuid);
            Assert.Equal("uuid-2", ControllerStandIn.Get("/etc/linuxcnc/mkuuid").Trim());
        }
    }
}
