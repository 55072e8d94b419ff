/*
 * Tests parking from the ParkingMenu through ParkingCommandHandler and the MDI controller to the
 * controller. Parking All sends a single G11 line that covers every configured axis.
 */
using System.Linq;
using Bellefen.Core;
using Solsarel.Cnc.Machine.Parking;
using Solsarel.Cnc.Machine.Parking.Gui;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Parking from its menu through the MDI controller to the controller stand-in, as Mint joins them.
    /// </summary>
    public class ParkingTests
    {
        [Fact]
        public void ParkAll_SendsOneMdiLineForEveryRealAxis()
        {
            using var rig = new MachineRig();
            using var parking = new ParkingCommandHandler(rig.Schedulers, rig.Mdi, rig.Homing, rig.Axes);
            // Parking stays disabled until the machine is powered on and homed.
            Assert.False(parking.Enabled);
            rig.PowerOnHomed(TaskMode.Manual);
            // X is moved 40 away first, so that parking has a distance to cover.
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcAxisIncrJog(0, 10.0, 40.0, cb, 5000));
            ControllerConnection.WaitUntil(() => parking.Enabled, "parking enabled");

            using var menu = new ParkingMenu(rig.Axes, parking);
            var entries = menu.Groups.Items.Single().GroupEntries.Items.Cast<ParkingMenuEntry>().ToList();
            // One group holds Park All followed by one entry per axis, in axis order.
            Assert.Equal(new[] { "Park All", "Park X", "Park Y", "Park Z" }, entries.Select(e => e.Title));
            entries[0].Execute();

            // The single line carries a zero for each of the three axes.
            ControllerConnection.WaitUntil(() => rig.C.Status.InterpStatusTopic.Command == "G11 P53 X0.0 Y0.0 Z0.0", "the parking line");
            ControllerConnection.WaitUntil(() => rig.C.Status.MotionStatusTopic.Position.X == 0.0, "X parked");
        }
    }
}
