/*
 * Tests OverrideController and SpindleOverrideController limiting feed, rapid and spindle
 * overrides and sending them to the controller.
 */
using Bellefen.Core;
using Solsarel.Cnc.Machine.Override;
using Solsarel.Cnc.Machine.Spindle;
using Solsarel.Tests.Bellefen;
using Xunit;

namespace Solsarel.Tests.Machine
{
    public class OverrideTests
    {
        [Fact]
        public void Overrides_LimitedAndSentToTheController()
        {
            using var rig = new MachineRig();
            using var overrides = new OverrideController(rig.C.Status.MachineConfigTopic, rig.C.Status.MotionStatusTopic, rig.C.Command);
            using var spindle = new SpindleOverrideController(rig.Schedulers, rig.C.Command, rig.C.Status);
            rig.C.PowerOn(TaskMode.Manual);
            // The overrides become enabled only after power-on, so they are sent only after this
            // wait.
            ControllerConnection.WaitUntil(() => overrides.Enabled && spindle.Enabled, "overrides enabled");
            var motion = rig.C.Status.MotionStatusTopic;

            // A feed of 5.0 is asked for but 2.0 is applied, on the controller and in FeedOverride
            // alike; the rapid override of 0.25 passes unchanged.
            overrides.Execute(new MachineOverrideCommand(MachineOverrideType.Feed, 5.0));
            overrides.Execute(new MachineOverrideCommand(MachineOverrideType.Rapid, 0.25));
            // Turning the spindle override on with 1200 makes the controller report a spindle
            // speed of 1200.
            spindle.Execute(new MachineSpindleOverrideCommand(true, 1200));

            ControllerConnection.WaitUntil(() => motion.Feedrate == 2.0 && motion.RapidRate == 0.25 && motion.SpindleSpeed == 1200, "overrides applied");
            Assert.Equal(2.0, overrides.FeedOverride);
        }
    }
}
