/*
 * Exercises the probe offset controller over the rig's interpreter parameter block, and the
 * quick-probe panel of the probe control menu. The first test checks that probe settings are
 * converted to millimetres and written to numbered parameters, and that parameter changes flow
 * back into the probe list. The second wires probe and device-output HAL components, a work offset
 * controller and the menu together. It checks that a work probe blocks probing until its actuator
 * output reads down, and that probing with the other target sends an MDI line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bellefen.Core;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Probing;
using Solsarel.Cnc.Machine.Probing.Gui;
using Solsarel.Core.Menus;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Tests.Bellefen;
using Xunit;
using Position = Solsarel.Core.Numeric.Position;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Probe settings kept in the interpreter's parameter block, and the quick probe sent through
    /// MDI to the controller stand-in.
    /// </summary>
    public class ProbingTests
    {
        /// <summary>
        /// Builds a probe whose offset has only X set and whose high feed varies; the remaining
        /// arguments are fixed for every probe built here.
        /// </summary>
        private static ProbeConfig Probe(int index, UnitDetail linear, UnitDetail angular, double x, double highFeed) =>
            new ProbeConfig(index, "probe " + index, new UnitizedPosition(linear, angular, new Position(x, 0, 0, 0, 0, 0, 0, 0, 0)),
                highFeed, 10, 0.25, 4, new UnitizedPosition(linear, angular, new Position()));

        /// <summary>
        /// Every controller here starts with probes 1 and 2, both in mm and degrees with high feed
        /// 100; only the machine definitions differ per test.
        /// </summary>
        private static ProbeOffsetController Controller(MachineRig rig, IReadOnlyDictionary<int, ProbeMachineDef> defs) =>
            new ProbeOffsetController(rig.Mm, rig.Deg, rig.Parameters, rig.Parameters.NumberedParameters,
                new[] { Probe(1, rig.Mm, rig.Deg, 0, 100), Probe(2, rig.Mm, rig.Deg, 0, 100) }, defs);

        [Fact]
        public void ProbeSettings_WrittenToTheirSlot_AndControllerValuesReadBack()
        {
            using var rig = new MachineRig();
            // The controller already holds a high feed for probe 1: it is kept at start-up.
            rig.Parameters.SetParameterRange(new[] { new NcParameter(4507, 900) });
            using var probes = Controller(rig, new Dictionary<int, ProbeMachineDef>
            {
                [2] = new ProbeMachineDef(3, 43, 120, 121, ProbeRole.WorkProbe),
            });
            // Reads the current value held at a numbered parameter address.
            double P(int address) => rig.Parameters.NumberedParameters.Lookup(address).Value.Value;
            // The 900 already present at 4507 wins over the configured 100, and the parameter is
            // not overwritten.
            Assert.Equal(900, probes.Probes.Lookup(1).Value.HighFeed.Value);
            Assert.Equal(900, P(4507));

            // Probe 2 arrives in inches with X 1 and high feed 2, so the stored values are 1 ×
            // 25.4 = 25.4 and 2 × 25.4 = 50.8.
            probes.Execute(new MachineProbeSettingCommand(Probe(2, rig.Units.GetUnitByAbbreviation("in"), rig.Deg, 1, 2)));

            // The last four values come from probe 2's machine definition (120, 121, then
            // attachment 3 and 43).
            Assert.Equal(new[] { 25.4, 50.8, 120, 121, 3, 43 }, new[] { 4520, 4527, 4536, 4537, 4538, 4539 }.Select(P));
            // Writing a parameter directly feeds back into the probe list: 4527 is probe 2's high
            // feed.
            rig.Parameters.SetParameterRange(new[] { new NcParameter(4527, 777) });
            Assert.Equal(777, probes.Probes.Lookup(2).Value.HighFeed.Value);
            // Only probe 2 is defined with the work probe role, so the lookup returns index 2 and
            // its attachment 3.
            Assert.True(probes.TryGetProbeByRole(ProbeRole.WorkProbe, out int index, out var def));
            Assert.Equal((2, 3), (index, def.AttachmentNumber));
        }

        [Fact]
        public void QuickProbe_TorchSendsOffsetAttachmentAndProbeLines_WorkProbeWaitsUntilDown()
        {
            // The output channel named here is the one probe 2's definition refers to, which makes
            // it the work probe's actuator.
            var channel = new MachineDeviceOutputChannelDescriptor("wp-actuate", null, "Work probe", MachineDeviceOutputEmergencyPolicy.Direct, true);
            var devices = new DeviceOutputHalComponent(new[] { channel });
            var probeHal = new ProbeHalComponent(new[] { new ProbeDescriptor("torch", "Torch"), new ProbeDescriptor("wp", "Work probe") });
            using var rig = new MachineRig(new HalComponent[] { devices, probeHal });
            using var probes = Controller(rig, new Dictionary<int, ProbeMachineDef>
            {
                [1] = new ProbeMachineDef(2, 42, 100, 101, ProbeRole.Ohmic),
                [2] = new ProbeMachineDef(3, 43, 120, 121, ProbeRole.WorkProbe, "wp-actuate"),
            });
            var work = new WorkOffsetController(rig.Parameters.NumberedParameters, rig.Parameters, rig.Mdi, rig.Position, rig.ToolOffsets, 41);
            using var overrides = new DeviceOutputOverrideController(devices);
            using var menu = new ProbeControlMenu(rig.Schedulers, probeHal, probes, overrides, work, rig.Mdi, rig.Units,
                new NoTranslationTranslator(), rig.Axes);
            // Digs the panel out of a menu expected to hold exactly one group with one entry;
            // Single throws if that layout changes.
            var panel = (ProbeControlPanelVm)((MenuContentEntry)menu.Groups.Items.Single().GroupEntries.Items.Single()).Content;
            var quick = panel.QuickProbe;
            var actuator = panel.WorkProbeActuator;
            rig.PowerOnHomed(TaskMode.Manual);
            ControllerConnection.WaitUntil(() => rig.Mdi.Enabled, "MDI enabled");

            // The work probe is the initially selected target, and probing is held back while its
            // actuator is up.
            Assert.True(quick.SelectedTarget.IsWorkProbe);
            Assert.Equal("Work probe must be down before probing.", quick.StatusText);
            // Driving the actuator's output pin on the twin component to 1 is what makes the
            // actuator read as down and clears the status.
            MachineRig.Set(rig.Twin(devices, "wp-actuate-out"), "wp-actuate-out", 1);
            ControllerConnection.WaitUntil(() => actuator.IsDown && quick.StatusText == string.Empty, "the work probe down");

            quick.SelectedTarget = quick.ProbeTargets.Single(t => !t.IsWorkProbe);
            // The ReactiveUI command does nothing until its observable is subscribed.
            quick.ProbeCommand.Execute().Subscribe();

            // Only the start of the sent line is matched.
            ControllerConnection.WaitUntil(() => rig.C.Status.InterpStatusTopic.Command.StartsWith("G15 Z[#<_METRIC>*0.15"), "the probe line");
            Assert.Equal("Probe command sent.", quick.StatusText);
        }
    }
}
