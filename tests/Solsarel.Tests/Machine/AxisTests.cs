/*
 * Checks loading and applying of dynamic axis settings. Saved entries go through a JSON round trip
 * and are filtered against the rig's axes, then passed to AxisDynamicConfigController. Its stored
 * values are compared before and after an edit made in inches.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Solsarel.Cnc.Machine.Axis;
using Xunit;

namespace Solsarel.Tests.Machine
{
    /// <summary>
    /// Dynamic axis settings as Mint loads and applies them: saved entries reconciled with the
    /// configured axes, then held in machine units within the axis maxima.
    /// </summary>
    public class AxisTests
    {
        [Fact]
        public void DynamicAxes_SavedSettingsResolvedClampedAndEditsNormalized()
        {
            using var rig = new MachineRig();
            // Serializing and deserializing copies the entries through JSON, as saved settings
            // would be read back.
            var saved = JsonConvert.DeserializeObject<List<AxisDynamicConfig>>(JsonConvert.SerializeObject(new[]
            {
                new AxisDynamicConfig(0, rig.Mm, -100, 400, 500, 50),
                new AxisDynamicConfig(1, rig.Deg, -1, 1, 1, 1),
                new AxisDynamicConfig(7, rig.Mm, -1, 1, 1, 1),
            }));
            var ignored = new List<string>();

            // Entries that do not apply are reported through ignored.Add rather than thrown, and
            // two of the three are expected to be dropped.
            var applicable = AxisDynamicConfigLoader.ResolveApplicableConfigs(saved, rig.Axes, rig.Units, ignored.Add);
            // With only axis 0 saved, axes 1 and 2 are expected to need defaults.
            Assert.Equal(new[] { 1, 2 }, AxisDynamicConfigLoader.GetMissingDefaults(saved.Take(1), rig.Axes, rig.Mm, rig.Deg).Select(a => a.Index.Value));
            using var controller = new AxisDynamicConfigController(rig.Schedulers, rig.Mm, rig.Deg, rig.C.Status.TaskStatusTopic,
                rig.C.Command, rig.Axes, applicable);

            Assert.Equal(2, ignored.Count);
            var x = controller.AxisDynamicConfigs.Lookup(0).Value;
            // MaxVelocity 500 is expected back as 100, capped at the axis maximum, while
            // acceleration 50 stays.
            Assert.Equal((-100.0, 400.0, 100.0, 50.0), (x.MinLimit.Value, x.MaxLimit.Value, x.MaxVelocity.Value, x.MaxAcceleration.Value));

            // -1, 10, 1 and 1 inches times 25.4 give -25.4, 254, 25.4 and 25.4 mm, and Units is
            // expected to be the rig's mm instance.
            controller.Execute(new MachineDynamicAxisSettingCommand(new AxisDynamicConfig(0, rig.Units.GetUnitByAbbreviation("in"), -1, 10, 1, 1)));

            x = controller.AxisDynamicConfigs.Lookup(0).Value;
            Assert.Same(rig.Mm, x.Units);
            Assert.Equal((-25.4, 254.0, 25.4, 25.4), (x.MinLimit.Value, x.MaxLimit.Value, x.MaxVelocity.Value, x.MaxAcceleration.Value));
        }
    }
}
