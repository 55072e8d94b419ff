/*
 * Joins the tool changer controller with the rig's tool offsets, remote sync, interpreter
 * parameters and a manual tool change controller. The first test writes a tool offset, syncs to
 * the remote side and reads the tool table file written in the controller folder. The second
 * pushes a tool changer configuration into numbered parameters and reads a changed Z back. The
 * third drives the controller's HAL pins to request tool changes and records the dialogs shown.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bellefen.Core;
using Solsarel.Cnc.Interp;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Cnc.Machine.Tooling.Gui;
using Solsarel.Core.Dialog;
using Solsarel.Core.Files;
using Solsarel.Core.Translation;
using Solsarel.Core.Units;
using Solsarel.Tests.Bellefen;
using Xunit;
using AxisPresenceFlags = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;
using Position = Solsarel.Core.Numeric.Position;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// The tool changer, the manual tool change and the tool table file, joined as Mint joins them
    /// over the controller stand-in.
    /// </summary>
    public class ToolingTests
    {
        /// <summary>
        /// Every changer here reads the controller's I/O status topic and the rig's parameters,
        /// using mm and degrees.
        /// </summary>
        private static ToolChangerController Changer(MachineRig rig, ToolChangerHalComponent hal) =>
            new ToolChangerController(rig.Schedulers, hal, rig.C.Status.IoStatusTopic, rig.Parameters,
                rig.Parameters.NumberedParameters, rig.Mm, rig.Deg);

        [Fact]
        public void ToolTable_WrittenBySyncAndSentToTheController()
        {
            var hal = new ToolChangerHalComponent();
            using var rig = new MachineRig(new[] { hal });
            using var changer = Changer(rig, hal);
            // The listener writes the local tool table and is what puts the file into the
            // controller folder on sync.
            rig.RemoteSync.AddListener(new BellefenRemoteToolFileManager(rig.ToolOffsets, changer,
                Path.Combine(rig.Folder, "local", "tool.tbl")));
            rig.C.PowerOn(TaskMode.Manual);
            // Offsets can be edited only once the machine is on, so the test waits for that before
            // writing.
            ControllerConnection.WaitUntil(() => rig.ToolOffsets.Enabled, "tool offsets editable");
            // Sets X 1.5 and Z -2.25 for tool 2; the flags select X and Z, and the other axes
            // print as zero in the file line.
            rig.ToolOffsets.Execute(new MachineToolOffsetCommand(2, AxisPresenceFlags.X | AxisPresenceFlags.Z, false,
                newOffset: new UnitizedPosition(rig.Mm, rig.Deg, new Position(1.5, 0, -2.25, 0, 0, 0, 0, 0, 0)),
                description: "drill"));

            var done = new TaskCompletionSource<SyncResult>();
            rig.RemoteSync.Execute(new SyncRemoteCommand(SyncRemoteDirection.ToRemote, r => done.TrySetResult(r)));

            // The sync reports through its callback, so the test waits on it with the rig's usual
            // timeout.
            Assert.True(done.Task.Wait(ControllerConnection.Wait), "the sync did not finish");
            var lines = File.ReadAllLines(Path.Combine(rig.Folder, "controller", "tool.tbl"));
            Assert.Equal(";", lines[0]);
            // The table has a fixed length, with tool 2 on the third line after the leading ";"
            // line.
            Assert.Equal(56, lines.Length);
            Assert.Equal("T2 P2 X1.500000 Y0.000000 Z-2.250000 A0.000000 B0.000000 C0.000000 U0.000000 V0.000000 W0.000000 D0.000000;drill",
                lines[2]);
        }

        [Fact]
        public void ToolProbeConfig_PushedAsParameters_AndProbeZReadBack()
        {
            var hal = new ToolChangerHalComponent();
            using var rig = new MachineRig(new[] { hal });
            using var changer = Changer(rig, hal);
            var probe = new ToolProbeConfig(new UnitizedPosition(rig.Mm, rig.Deg, new Position(10, 20, -30, 0, 0, 0, 0, 0, 0)),
                500, 50, 0.5, ToolProbeShiftDirection.NegativeY);

            // Tool change position (5, 6) and the probe config go in together; the true flag shows
            // up as 1 at 4920 and as the skip-move override pin.
            changer.AssignConfig(new ToolChangerConfig(new UnitizedPosition(rig.Mm, rig.Deg, new Position(5, 6, 0, 0, 0, 0, 0, 0, 0)), true, probe));

            double P(int address) => rig.Parameters.NumberedParameters.Lookup(address).Value.Value;
            // Traced: 4900 and 4901 hold 5 and 6; from 4920, 1, then X 10, Y 20 and Z -30, each
            // followed by 500 and 50, then the shift direction and 0.5. This puts the probe Z at
            // 4927.
            Assert.Equal(new[] { 5.0, 6.0, 1, 10, 500, 50, 20, 500, 50, -30, 500, 50, -2, 0.5 },
                new[] { 4900, 4901 }.Concat(Enumerable.Range(4920, 12)).Select(P));
            Assert.True(hal.ManualChangeSkipMoveOverride.Value);

            // Writing 4927 updates only Z of the probe position; X keeps 10.
            rig.Parameters.SetParameterRange(new[] { new NcParameter(4927, -31.5) });

            Assert.Equal(-31.5, changer.Config.ProbeConfig.Position.Value.Position.Z);
            Assert.Equal(10, changer.Config.ProbeConfig.Position.Value.Position.X);
        }

        [Fact]
        public void ManualToolChange_ShowsTheToolAndConfirmsTheChange()
        {
            var hal = new ToolChangerHalComponent();
            using var rig = new MachineRig(new[] { hal });
            using var changer = Changer(rig, hal);
            var dialogs = new DialogRecorder();
            // With 1 and 40 passed here, tool 41 gets no dialog while tool 5 does.
            using var manual = new ManualToolChangeController(rig.Schedulers, new NoTranslationTranslator(), rig.Units,
                dialogs, changer, rig.ToolOffsets, 1, 40);
            // A twin of the changer's HAL component, whose pins act as the controller side.
            var controller = rig.Twin(hal, "tool-prep-no", "change-tool");

            // The controller asks for tool 41 (an attachment): out of the manual range.
            MachineRig.Set(controller, "tool-prep-no", 41);
            MachineRig.Set(controller, "change-tool", 1);
            // The request reaches the changer, but no dialog is shown and the change is not
            // confirmed.
            ControllerConnection.WaitUntil(() => changer.NewToolNumber == 41 && hal.ChangeTool.Value, "tool 41 requested");
            Assert.Empty(dialogs.Shown);
            Assert.False(hal.ToolChanged.Value);
            // change-tool is dropped before the next request so that the following rise to 1 is
            // seen as a new change.
            MachineRig.Set(controller, "change-tool", 0);

            MachineRig.Set(controller, "tool-prep-no", 5);
            MachineRig.Set(controller, "change-tool", 1);

            // The recorder answers Ok at once, so the confirmation comes back without any user.
            ControllerConnection.WaitUntil(MachineRig.PinIs(controller, "tool-changed", 1), "the change confirmed on the controller");
            Assert.Equal(5, ((ManualToolChangeVm)dialogs.Shown.Single().ViewModel).ToolChangeNumber);
            MachineRig.Set(controller, "change-tool", 0);
            // Dropping the request also clears the confirmation pin.
            ControllerConnection.WaitUntil(MachineRig.PinIs(controller, "tool-changed", 0), "the confirmation reset");
        }

        /// <summary>
        /// Records every message dialog and answers it with Ok; file dialogs return null.
        /// </summary>
        private sealed class DialogRecorder : IDialogService
        {
            public List<DialogDescriptor> Shown { get; } = new List<DialogDescriptor>();

            public DialogResultStandard ShowMessageDialog(DialogDescriptor descriptor)
            {
                Shown.Add(descriptor);
                return new DialogResultStandard(DialogResult.Ok);
            }

            public FileDialogResult ShowFileDialog(DialogDescriptorFiles descriptor) => null;
        }
    }
}
