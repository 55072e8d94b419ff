/*
 * Homing through rig.Homing: all axes at once starting from MDI mode after a jog, and a single
 * axis through its own command handler while the others stay unhomed.
 */
using System.Linq;
using Bellefen.Core;
using Solsarel.Cnc.Machine.Homing;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class HomingTests
    {
        [Fact]
        public void HomeAll_SwitchesToManualAndHomesEveryAxis()
        {
            using var rig = new MachineRig();
            rig.C.PowerOn(TaskMode.Manual);
            // An incremental jog of axis 0 comes first and MDI mode is set after it, so homing
            // starts from MDI; the controller is expected back in Manual afterwards.
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcAxisIncrJog(0, 10.0, 7.0, cb, 5000));
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcTaskSetMode(TaskMode.MDI, cb, 5000));
            ControllerConnection.WaitUntil(() => rig.Homing.Enabled, "homing enabled");
            Assert.False(rig.Homing.AllAxesHomed);

            // Index -1 is used here to home every axis in one command.
            rig.Homing.Execute(new MachineHomingCommand(-1, true, 5000));

            ControllerConnection.WaitUntil(() => rig.Homing.AllAxesHomed, "all axes homed");
            Assert.Equal(TaskMode.Manual, rig.C.Status.TaskStatusTopic.TaskMode);
            Assert.Equal(0.0, rig.C.Status.MotionStatusTopic.Position.X);
            // Entries with a negative index are left out of the homed-state check.
            Assert.All(rig.Homing.Axes.Items.Where(a => a.Index >= 0), a => Assert.Equal(HomingState.Homed, a.State));
        }

        [Fact]
        public void AxisHandler_HomesItsAxisOnly()
        {
            using var rig = new MachineRig();
            rig.C.PowerOn(TaskMode.Manual);
            var y = rig.Homing.AxisCommandHandlers.Items.Single(h => h.Coordinate == "Y");
            ControllerConnection.WaitUntil(() => y.Enabled, "Y can home");

            // The command carries the handler's own AxisIndex; afterwards only Y should be homed,
            // with X and the all-axes flag still false.
            y.Execute(new MachineHomingCommand(y.AxisIndex, true, 5000));

            ControllerConnection.WaitUntil(() => y.Homed, "Y homed");
            Assert.False(rig.Homing.AllAxesHomed);
            Assert.False(rig.Homing.AxisCommandHandlers.Items.Single(h => h.Coordinate == "X").Homed);
        }
    }
}
