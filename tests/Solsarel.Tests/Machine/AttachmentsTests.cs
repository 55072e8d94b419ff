/*
 * Drives the attachment, tilt head, primary attachment and drill panel controllers on a
 * MachineRig, then checks what reaches tool offsets, named parameters and HAL pins. Each test
 * builds its HAL components first and hands them to the rig. It then wires controllers to the
 * rig's schedulers, offsets and parameters, and sends commands only after WaitUntil sees the
 * controller Enabled following power-on. Pin values on the controller side are read through
 * rig.Twin. They are polled with WaitUntil because they arrive asynchronously.
 */
using System.Linq;
using Bellefen.Core;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Attachments.Gui;
using Solsarel.Cnc.Machine.Indication;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Cnc.Machine.Tooling;
using Solsarel.Core.Units;
using Solsarel.Tests.Bellefen;
using Xunit;
using Position = Solsarel.Core.Numeric.Position;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Attachments, the tilt head and the drill, joined as Mint joins them over the controller
    /// stand-in; the controller's copy of the HAL pins is read by a second HAL client.
    /// </summary>
    public class AttachmentsTests
    {
        /// <summary>
        /// Builds a position with X, Y and Z in the given linear unit and the rig's degree unit for
        /// rotary values; the other six coordinates are zero.
        /// </summary>
        private static UnitizedPosition At(MachineRig rig, UnitDetail linear, double x, double y, double z) =>
            new UnitizedPosition(linear, rig.Deg, new Position(x, y, z, 0, 0, 0, 0, 0, 0));

        /// <summary>
        /// Expects an attachment edit entered in inches to land on tool 42 in millimetres and in
        /// that tool's att-feed named parameter. A tool change to 42 requested from the controller
        /// side should then be confirmed and push the attachment's values onto the HAL pins.
        /// </summary>
        [Fact]
        public void Attachment_OffsetGoesToItsTool_AndItsValuesToHalWhenTheControllerChangesToIt()
        {
            var changerHal = new ToolChangerHalComponent();
            var attachmentHal = new AttachmentHalComponent();
            var laser = new LaserIndicatorHalComponent();
            using var rig = new MachineRig(new HalComponent[] { changerHal, attachmentHal, laser });
            using var changer = new ToolChangerController(rig.Schedulers, changerHal, rig.C.Status.IoStatusTopic, rig.Parameters,
                rig.Parameters.NumberedParameters, rig.Mm, rig.Deg);
            var work = new WorkOffsetController(rig.Parameters.NumberedParameters, rig.Parameters, rig.Mdi, rig.Position, rig.ToolOffsets, 41);
            var inch = rig.Units.GetUnitByAbbreviation("in");
            // The attachment starts at the origin; the command below moves it to X 1, Y 2 inches.
            var scriber = new AttachmentParams(1, "scriber", At(rig, inch, 0, 0, 0), 0.2, 0.1, 0.5, 0.1, 100, 10);
            using var attachments = new AttachmentController(rig.Mm, rig.ToolOffsets, work, null, new[] { scriber });
            using var halController = new AttachmentHalController(rig.Schedulers, attachmentHal, attachments, rig.Position, changer, rig.Parameters, laser);
            var controllerCopy = rig.Twin(attachmentHal);
            rig.C.PowerOn(TaskMode.Manual);
            // Waits until the controller reports Enabled, meaning tool offsets are editable,
            // before sending the setting command.
            ControllerConnection.WaitUntil(() => attachments.Enabled, "tool offsets editable");

            attachments.Execute(new MachineAttachmentSettingCommand(
                new AttachmentParams(1, "scriber", At(rig, inch, 1, 2, 0), 0.2, 0.1, 0.5, 0.1, 100, 10), false));

            // Reads the offset back in millimetres: 1 in × 25.4 = 25.4 and 2 in × 25.4 = 50.8, the
            // pair checked next.
            var tool = rig.ToolOffsets.GetIndexedOffset(42).Offset.GetInNewUnits(rig.Mm, rig.Deg).Position;
            Assert.Equal((25.4, 50.8), (tool.X, tool.Y));
            // The feed is stored as a named parameter keyed by tool number, here "-42", and
            // compared to six decimal places.
            Assert.Equal(2540, rig.Parameters.NamedParameters.Lookup("_hal[att-feed]-42").Value.Value, 6);

            // This twin names tool-prep-no and change-tool, which are the pins the test writes as
            // the controller.
            var controllerChanger = rig.Twin(changerHal, "tool-prep-no", "change-tool");
            // Preparing tool 42 and then raising change-tool makes the controller's change
            // request; tool-changed reaching 1 shows the changer confirmed it with no operator
            // step.
            MachineRig.Set(controllerChanger, "tool-prep-no", 42);
            MachineRig.Set(controllerChanger, "change-tool", 1);

            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerChanger, "tool-changed", 1), "the change confirmed without the operator");
            // These pins are polled after the confirmation because the test expects the change to
            // tool 42 to send the scriber's values.
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "att-feed", 2540), "the scriber's feed on the controller");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "att-raph", 12.7), "the scriber's rapid height on the controller");
        }

        /// <summary>
        /// Expects the tilt head's first position in tool 41's offset as given. The second position
        /// should reach HAL with its axes rearranged: X 40 to toolz, Y -0.5 negated to tooly 0.5,
        /// and Z -180 to toolx. The -40 argument should appear on joint2-s-off.
        /// </summary>
        [Fact]
        public void TiltHead_GeometryToHalAndJoint1OffsetToTool41()
        {
            var tiltHal = new TiltHeadHalComponent();
            using var rig = new MachineRig(new[] { tiltHal });
            var work = new WorkOffsetController(rig.Parameters.NumberedParameters, rig.Parameters, rig.Mdi, rig.Position, rig.ToolOffsets, 41);
            using var tilt = new TiltHeadController(rig.Mm, tiltHal, rig.ToolOffsets, work, null);
            var controllerCopy = rig.Twin(tiltHal);
            rig.C.PowerOn(TaskMode.Manual);
            ControllerConnection.WaitUntil(() => tilt.Enabled, "tool offsets editable");
            var config = new TiltHeadConfig(1, "Tilt Head", 41, -40, 120, 90, At(rig, rig.Mm, 3, 4, 5), At(rig, rig.Mm, 40, -0.5, -180), -75);

            tilt.Execute(new MachineTiltHeadSettingCommand(config, false));

            // The config was built in millimetres, so the offset is read without GetInNewUnits.
            var tool = rig.ToolOffsets.GetIndexedOffset(41).Offset.Position;
            Assert.Equal((3.0, 4.0, 5.0), (tool.X, tool.Y, tool.Z));
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "toolz", 40), "tool X as HAL Z");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "tooly", 0.5), "tool Y negated");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "toolx", -180), "tool Z as HAL X");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "joint2-s-off", -40), "joint 2 offset");
        }

        /// <summary>
        /// After power-on and homing, the handler is expected to issue M106 P0 through MDI, seen as
        /// the interpreter's current command.
        /// </summary>
        [Fact]
        public void PrimaryAttachment_SelectedOnceByMdiWhenTheMachineIsFirstHomed()
        {
            using var rig = new MachineRig();
            var primary = new PrimaryAttachmentHandler(rig.Schedulers, rig.Homing, rig.Mdi, "G21");

            rig.PowerOnHomed(TaskMode.Manual);

            ControllerConnection.WaitUntil(() => rig.C.Status.InterpStatusTopic.Command == "M106 P0", "the primary attachment selected");
        }

        [Fact]
        public void DrillPanel_PurgeTargetAndEnableReachTheController()
        {
            // A count of 2 yields three purge targets, All plus one per drill, as the assertion
            // below lists.
            var drillConfig = new MachineDrillControlConfig(2, new MachineGpioConfig(0, false, false, string.Empty));
            var drillHal = new DrillHalComponent(drillConfig.CreateGuiComponentConfig());
            using var rig = new MachineRig(new[] { drillHal });
            using var overrides = new DeviceOutputOverrideController(null);
            using var panel = new DrillControlPanelVm(rig.Schedulers, drillHal, overrides);
            var controllerCopy = rig.Twin(drillHal);
            Assert.Equal(new[] { "All", "Drill 1", "Drill 2" }, panel.PurgeTargets.Select(t => t.Title));

            // Setting DrillEnable on the GUI-side component should appear as enable 1 on the
            // controller and as Enabled in the panel text.
            drillHal.DrillEnable.SetValue(true);
            // Index 2 is Drill 2, and that index is expected to reach user-purge-target as 2.
            panel.SelectedPurgeTarget = panel.PurgeTargets[2];

            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "user-purge-target", 2), "purge target 2 on the controller");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "enable", 1), "purge enabled on the controller");
            Assert.Equal("Enabled", panel.PurgeEnable.ValueText);
        }
    }
}
