/*
 * Tests LifterController with lifter configs saved and loaded through Json.NET, then resolved to
 * the rig's units. The controller writes them to the pins of a position-dependent output HAL
 * component, and a twin client reads the values back on the controller side. Measure and force
 * commands then change those pins, with the measurement taken from the live Z position.
 */
using System.Linq;
using Bellefen.Core;
using Newtonsoft.Json;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Io;
using Solsarel.Cnc.Machine.Lifter;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Lifter settings, saved as Mint saves them, pushed to the position-dependent outputs on the
    /// controller stand-in; a measurement takes the live axis position.
    /// </summary>
    public class LifterTests
    {
        [Fact]
        public void Lifters_SavedSettingsReachTheOutputs_AndCenterIsMeasuredFromTheAxis()
        {
            // Two outputs named lift1 and lift2; each output's pins carry its name as a prefix,
            // such as lift1-center or lift2-user-force.
            var outputs = new MachinePositionDependentOutputsConfig(new[] { "lift1", "lift2" }.Select(name =>
                new MachinePositionDependentOutputConfig(2, 0, null, null, name, null, MachinePositionDependentOutputForceValue.Calculated)));
            var hal = new MachinePositionDependentOutputSettingsHalComponent(outputs);
            using var rig = new MachineRig(new[] { hal });
            var inch = rig.Units.GetUnitByAbbreviation("in");
            // As the pin values show, lifter 1 is enabled in inches with center 1, positive offset
            // 0.1 and negative offset -0.2; lifter 2 is disabled.
            var saved = JsonConvert.SerializeObject(new[] { new LifterConfig(1, true, inch, 1, 0.1, -0.2), new LifterConfig(2, false, inch, 0, 0, 0) });
            var lifters = JsonConvert.DeserializeObject<LifterConfig[]>(saved).Select(l => l.ResolveConfigUnits(rig.Units));
            using var controller = new LifterController(rig.Mm, hal, rig.Position, lifters);
            // Created with no driven pins, so every pin of the copy is an input that reads what
            // the controller was sent.
            var controllerCopy = rig.Twin(hal);

            // Pins hold millimetres: a center of 1 in is 25.4, and an offset of -0.2 in is -5.08.
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "lift1-center", 25.4), "lifter 1 center in mm");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "lift1-off-neg", -5.08), "lifter 1 negative offset in mm");
            // The disabled lifter's center reads 1000000 rather than its configured 0.
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "lift2-center", 1000000), "disabled lifter 2 parked");
            Assert.True(controller.LifterOnAxis(2));

            rig.C.PowerOn(TaskMode.Manual);
            // The sign of the second argument sets the direction and the third the distance, so Z
            // moves 20 down to -20, as the wait confirms.
            rig.C.SendCompleted(cb => rig.C.Command.SendEmcAxisIncrJog(2, -20.0, 20.0, cb, 5000));
            ControllerConnection.WaitUntil(() => rig.Position.AbsolutePosition.MachinePosition.Z == -20, "Z at -20");
            // Measuring Center takes the live Z position as lifter 1's center, -20 mm, even though
            // the config is passed in inches; the offset of 0.1 in stays at 2.54 mm.
            controller.Execute(new MachineLifterSettingCommand(MachineLifterCommandType.SetConfigValue,
                controller.Lifters.Lookup(1).Value.GetInNewUnits(inch), MachineLifterMeasurementType.Center));
            // ForceOverride on lifter 2 sets its user-force pin to 1.
            controller.Execute(new MachineLifterSettingCommand(MachineLifterCommandType.ForceOverride,
                controller.Lifters.Lookup(2).Value, MachineLifterMeasurementType.None));

            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "lift1-center", -20), "lifter 1 center measured");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "lift1-off-pos", 2.54), "lifter 1 offset kept in mm");
            ControllerConnection.WaitUntil(MachineRig.PinIs(controllerCopy, "lift2-user-force", 1), "lifter 2 forced");
        }
    }
}
