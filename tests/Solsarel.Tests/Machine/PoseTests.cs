/*
 * Checks that the digital readout view model, fed by the rig's position and unit observables,
 * shows the machine position per axis after an MDI rapid move, formatted to three decimals with
 * the axis unit.
 */
using System.Linq;
using Bellefen.Core;
using Solsarel.Cnc.Machine.Pose.Gui;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class PoseTests
    {
        [Fact]
        public void Readout_ShowsTheMachinePositionPerAxisInProgramUnits()
        {
            using var rig = new MachineRig();
            var readout = new DigitalReadoutVm(rig.Position.AbsolutePositionObs, rig.Position.InterpLinearUnitObs,
                rig.Position.InterpAngularUnitObs, rig.Units, rig.Schedulers, rig.Axes);
            // Activated before the machine powers on, so the readout is already listening when the
            // move changes the position.
            readout.Activator.Activate();
            rig.PowerOnHomed(TaskMode.MDI);

            rig.C.SendCompleted(cb => rig.C.Command.SendEmcTaskPlanExecute("G0 X12.5 Z-3", cb, 5000));

            // The position arrives asynchronously, so the test waits on the X row's text before
            // checking row order and the Z row.
            ControllerConnection.WaitUntil(() => readout.AxisRows.First().AxisPosition == "12.500", "X readout");
            Assert.Equal(new[] { "X", "Y", "Z" }, readout.AxisRows.Select(r => r.AxisName));
            Assert.Equal(("-3.000", "mm"), (readout.AxisRows.Last().AxisPosition, readout.AxisRows.Last().Units));
        }
    }
}
