/*
 * Checks output override menu entries and EtherCAT diagnostic status against pins written from the
 * controller side through rig.Twin. Each test uses WaitUntil until the value crosses between the
 * two HAL clients.
 */
using System.Linq;
using Bellefen.Core;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Io.Gui;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Output overrides and EtherCAT diagnostics over the controller stand-in's HAL: a second HAL
    /// client stands for the controller's side of the pins.
    /// </summary>
    public class IoTests
    {
        /// <summary>
        /// The entry stays disabled until the controller allows overrides, and forcing on writes
        /// value and set requests. It shows as forced on only once the controller reports the
        /// override active and the output on. Unchecking sends a release request.
        /// </summary>
        [Fact]
        public void OutputOverride_MenuEntryForcesOnThenReleases()
        {
            var channel = new MachineDeviceOutputChannelDescriptor("Pump", null, "Coolant pump", MachineDeviceOutputEmergencyPolicy.Direct, true);
            var devices = new DeviceOutputHalComponent(new[] { channel });
            using var rig = new MachineRig(new[] { devices });
            using var overrides = new DeviceOutputOverrideController(devices);
            using var menu = new DeviceOutputForceOnOverrideMenu(rig.Schedulers, "Outputs", "Pump", overrides.OverrideChannels, overrides);
            var entry = (DeviceOutputForceOnOverrideMenuEntry)menu.Groups.Items.Single().GroupEntries.Items.Single();
            // The three pins listed are the ones this test writes as the controller.
            var controller = rig.Twin(devices, "pump-override-enabled", "pump-override-active", "pump-out");
            Assert.False(entry.Enabled);

            MachineRig.Set(controller, "pump-override-enabled", 1);
            ControllerConnection.WaitUntil(() => entry.Enabled, "override allowed by the controller");
            entry.Checked = true;
            entry.Execute();

            ControllerConnection.WaitUntil(MachineRig.PinIs(controller, "pump-override-value", 1), "forced value on the controller");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controller, "pump-override-set", 1), "set request on the controller");
            MachineRig.Set(controller, "pump-override-active", 1);
            MachineRig.Set(controller, "pump-out", 1);
            // The tooltip uses the channel's description, Coolant pump, from the descriptor.
            ControllerConnection.WaitUntil(() => entry.Checked && entry.Tooltip == "Coolant pump is forced on", "shown as forced on");

            entry.Checked = false;
            entry.Execute();
            ControllerConnection.WaitUntil(MachineRig.PinIs(controller, "pump-override-release", 1), "release request on the controller");
        }

        /// <summary>
        /// With n0's config, operational and count pins all good, every node reads Ready. A config
        /// error with zero responding devices then faults entry 0 and leaves entry 1, the drive,
        /// not ready.
        /// </summary>
        [Fact]
        public void EthercatDiagnostics_StatusFollowsTheControllersPins()
        {
            var master = new EthercatDiagnosticNode("lcec.0", displayName: "Master 0");
            var drive = new EthercatDiagnosticNode("lcec.0.1", "lcec.0", displayName: "X drive", position: 1);
            var diagnostics = new EthercatDiagnosticsHalComponent(new[] { master, drive });
            using var rig = new MachineRig(new[] { diagnostics });
            // Every pin of the component is listed, so the test can write any of them from the
            // controller side.
            var controller = rig.Twin(diagnostics, diagnostics.Pins.Items.Select(p => p.Name).ToArray());
            void Set(string pin, int value) => MachineRig.Set(controller, pin, value);

            Set("n0.config-ok", 1);
            Set("n0.all-op", 1);
            Set("n0.expected-count", 1);
            Set("n0.actual-count", 1);
            ControllerConnection.WaitUntil(() => diagnostics.ReadStatus().All(s => s.Ready && s.Status == "Ready"), "bus ready");

            Set("n0.config-error", 3);
            Set("n0.actual-count", 0);
            // The detail text starts with the expected and responding device counts, here 1 and 0.
            ControllerConnection.WaitUntil(() => diagnostics.ReadStatus()[0] is var s && s.Faulted
                && s.Detail.StartsWith("Expected devices: 1; responding: 0."), "topology fault with no device responding");
            Assert.False(diagnostics.ReadStatus()[1].Ready);
        }
    }
}
