using Bellefen.Core;
using Solsarel.Cnc.Machine.Parking;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Parking through the MDI controller to the controller stand-in, as Mint joins them.
    /// </summary>
    public class ParkingTests
    {
        [Fact]
        public void ParkAll_SendsOneMdiLineForEveryRealAxis()
        {
            using var rig = new MachineRig();
            using var parking = new ParkingCommandHandler(rig.Schedulers, rig.Mdi, rig.Homing, rig.Axes);
            Assert.False(parking.Enabled);
            rig.PowerOnHomed(TaskMode.Manual);
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcAxisIncrJog(0, 10.0, 40.0, cb, 5000));
            ControllerConnection.WaitUntil(() => parking.Enabled, "parking enabled");

            parking.Execute(new MachineParkingCommand("All"));

            ControllerConnection.WaitUntil(() => rig.C.Status.InterpStatusTopic.Command == "G11 P53 X0.0 Y0.0 Z0.0", "the parking line");
            ControllerConnection.WaitUntil(() => rig.C.Status.MotionStatusTopic.Position.X == 0.0, "X parked");
        }
    }
}
