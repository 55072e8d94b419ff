/*
 * Tests WorkOffsetController storing the current machine position as a work offset, both in
 * numbered parameters and as a G10 line sent through MDI.
 */
using Bellefen.Core;
using Solsarel.Cnc.Machine.Offsets.Work;
using Solsarel.Tests.Bellefen;
using Xunit;
using AxisPresenceFlags = Solsarel.Cnc.Machine.Pose.AxisPresenceFlags;

namespace Solsarel.Tests.Machine
{
    public class OffsetsTests
    {
        [Fact]
        public void WorkOffset_SetAtTheMachinePositionAsParametersAndG10()
        {
            using var rig = new MachineRig();
            rig.PowerOnHomed(TaskMode.Manual);
            // The sign of the second argument sets the direction and the third the distance: X
            // moves +12 and Y moves -3.
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcAxisIncrJog(0, 10.0, 12.0, cb, 5000));
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcAxisIncrJog(1, -10.0, 3.0, cb, 5000));
            ControllerConnection.WaitUntil(() => rig.Position.AbsolutePosition.MachinePosition.Y == -3.0 && rig.Mdi.Enabled, "machine at X12 Y-3");
            var offsets = new WorkOffsetController(rig.Parameters.NumberedParameters, rig.Parameters, rig.Mdi, rig.Position, rig.ToolOffsets, 41);

            // Offset 2 is flagged for X and Y only. Its X and Y land in parameters 5241 and 5242,
            // and Z, 5243, stays unset.
            offsets.Execute(new MachineWorkOffsetCommand(2, AxisPresenceFlags.X | AxisPresenceFlags.Y));

            Assert.Equal(12.0, rig.Parameters.NumberedParameters.Lookup(5241).Value.Value);
            Assert.Equal(-3.0, rig.Parameters.NumberedParameters.Lookup(5242).Value.Value);
            Assert.False(rig.Parameters.NumberedParameters.Lookup(5243).HasValue);
            Assert.Equal(12.0, offsets.GetIndexedOffset(2).Offset.Position.X);
            // The same values go to the controller as one G10 L2 P2 line, each written with six
            // decimals.
            ControllerConnection.WaitUntil(() => rig.C.Status.InterpStatusTopic.Command == "G10 L2 P2 X12.000000 Y-3.000000", "G10 sent");
        }
    }
}
