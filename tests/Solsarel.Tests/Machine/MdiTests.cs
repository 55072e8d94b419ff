/*
 * Tests MdiController running queued lines on the controller once MDI is enabled, and dropping a
 * line while it is disabled.
 */
using Bellefen.Core;
using Solsarel.Cnc.Machine.Mdi;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class MdiTests
    {
        [Fact]
        public void Lines_QueuedSwitchToMdiAndRunInOrder()
        {
            using var rig = new MachineRig();
            rig.PowerOnHomed(TaskMode.Manual);
            ControllerConnection.WaitUntil(() => rig.Mdi.Enabled, "MDI enabled");

            // The first two lines differ only in case and spacing and both move to absolute X10.
            // The third moves relatively by X-4 and Y2, and the last moves to absolute Y7.
            rig.Mdi.Execute(new MachineMdiCommand("g90 g0 x10", forceSync: false));
            rig.Mdi.Execute(new MachineMdiCommand("G90  G0 X10", forceSync: false));
            rig.Mdi.Execute(new MachineMdiCommand("G91 G0 X-4 Y2", forceSync: false));
            rig.Mdi.Execute(new MachineMdiCommand("G90 G0 Y7"));

            var motion = rig.C.Status.MotionStatusTopic;
            // Y reaching 7 shows the last line ran, and X at 10 - 4 = 6 shows the relative line
            // ran after the absolute ones.
            ControllerConnection.WaitUntil(() => motion.Position.Y == 7.0, "last line run");
            Assert.Equal(6.0, motion.Position.X);
            ControllerConnection.WaitUntil(() => rig.RemoteSync.Enabled, "sync after the queue finished");
        }

        [Fact]
        public void Disabled_LineIsIgnored()
        {
            using var rig = new MachineRig();
            // Powered on in MDI mode without homing, which leaves MDI disabled.
            rig.C.PowerOn(TaskMode.MDI);

            rig.Mdi.Execute(new MachineMdiCommand("G0 X3"));

            Assert.False(rig.Mdi.Enabled);
            // No event marks a dropped line, so the test waits a fixed time and then checks that X
            // never moved from 0.
            System.Threading.Thread.Sleep(300);
            Assert.Equal(0.0, rig.C.Status.MotionStatusTopic.Position.X);
        }
    }
}
