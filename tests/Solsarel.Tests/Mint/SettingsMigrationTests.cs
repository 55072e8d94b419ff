/*
 * Runs Mint's settings migrations directly: legacy attachment offsets imported into the tool
 * table, the legacy rename check, and probe seeds built from hardware and legacy probes. A third
 * test checks that out-of-range saved THC values are reset when plasma settings register. Internal
 * and private migration methods are reached through MintRig's reflection helpers.
 */
using System.Collections.Generic;
using System.Linq;
using Solsarel.Cnc.Configuration;
using Solsarel.Cnc.Machine.Attachments;
using Solsarel.Cnc.Machine.Offsets.Tooling;
using Solsarel.Core.Numeric;
using Solsarel.Core.Units;
using Solsarel.Mint.Settings;
using Xunit;
using ProbeConfig = Solsarel.Cnc.Machine.Probing.ProbeConfig;

namespace Solsarel.Tests.Mint
{
    /// <summary>
    /// What Mint does to settings saved by earlier versions when a machine starts.
    /// </summary>
    public class SettingsMigrationTests
    {
        private static readonly IUnitDetailProvider Units = new DefaultUnitDetailProvider();
        private static readonly UnitDetail Inch = Units.GetUnitByAbbreviation("in");
        private static readonly UnitDetail Degree = Units.GetUnitByAbbreviation("deg");

        /// <summary>
        /// Inch and degree position with X, Y, Z and the rotary C as the sixth coordinate.
        /// </summary>
        private static UnitizedPosition At(double x, double y, double z, double c = 0) => new UnitizedPosition(Inch, Degree, new Position(x, y, z, 0, 0, c));

        /// <summary>
        /// Legacy attachment with only index, description, offset and Z use set; the rest are zero.
        /// </summary>
        private static AttachmentConfig Legacy(int index, string description, UnitizedPosition offset, bool usesZ = false) =>
            new AttachmentConfig(index, description, offset, usesZ, 0, 0, 0, 0, 0, 0);

        [Fact]
        public void LegacyAttachmentOffsetsMoveIntoTheToolTable()
        {
            var tools = new ToolTableSettings();
            tools.Offsets.Add(new ToolOffset(1, At(0, 0, 0), 1));
            tools.Offsets.Add(new ToolOffset(44, At(9, 9, 5, 30), 7, null, "kept"));

            // Traced: attachment 0 lands at tool 41 and attachment 3 at tool 44, so index 15 would
            // be tool 56.
            MintRig.CallInternal("Solsarel.Mint.Settings.LegacyAttachmentOffsetMigration", "Import",
                new[] { Legacy(3, "Scribe", At(1, 2, 3)), Legacy(15, "Beyond the table", At(1, 1, 1)), Legacy(0, "Head", At(4, 5, 6), usesZ: true) },
                tools, Units);

            // Attachment 3 is tool 44, replaced where it stood: X and Y from the attachment, Z (the
            // attachment does not use it) and the rotary axes from the tool; index 15 is skipped.
            var tool = tools.Offsets[1];
            Assert.Equal((44, 1d, 2d, 5d, 30d, 7, "kept"), (tool.Index, tool.Offset.Position.X, tool.Offset.Position.Y, tool.Offset.Position.Z, tool.Offset.Position.C, tool.Pocket, tool.Description));
            // The head uses Z, so its Z of 6 is taken from the attachment.
            Assert.Equal(6, tools.Offsets.Single(t => t.Index == 41).Offset.Position.Z);
            Assert.DoesNotContain(tools.Offsets, t => t.Index == 56);

            bool Renamed(int legacyIndex, string legacyName, int index, string name) => (bool)MintRig.CallInternal(
                "Solsarel.Mint.Settings.LegacyAttachmentOffsetMigration", "HasUnexpectedNameChange",
                Legacy(legacyIndex, legacyName, null), new MachineAttachmentConfig("k", index, true, false, name, null));
            // Index 0 is not treated as a rename.
            Assert.False(Renamed(0, "Primary Head", 0, "Plasma Torch"));
            // Trailing spaces and case differences are not a rename.
            Assert.False(Renamed(2, "scribe ", 2, "Scribe"));
            Assert.True(Renamed(2, "Scribe", 2, "Marker"));
        }

        [Fact]
        public void LegacyProbeValuesAreLaidOverTheMachineProbes()
        {
            using var rig = new MintRig();
            var hardware = new MachineGpioProbeConfig(new MachineGpioConfig(1, false, false), new MachineGpioConfig(2, true, false),
                halName: "touch", displayName: "Ohmic", probeIndex: 2, role: ProbeRole.Ohmic);
            var legacy = new ProbeSettings();
            legacy.Probes.Add(new ProbeConfig(2, "old", At(0, 0, 0.2), 0, 7, 0, 0, At(0, 0, 0)));
            legacy.Probes.Add(new ProbeConfig(4, "legacy only", At(1, 0, 0), 50, 5, 0, 0, At(0, 0, 0)));

            // The hardware probe is index 2 and matches legacy probe 2; legacy probe 4 has no
            // hardware counterpart.
            var seeds = (IReadOnlyList<ProbeConfig>)rig.Call("BuildProbeSeeds", Inch, Degree, new[] { hardware }, legacy);

            // The machine's probe keeps its name and default feed; the legacy offset and positive
            // latch feed come over; a probe only the old settings knew survives.
            Assert.Equal(new[] { 2, 4 }, seeds.Select(p => p.Index.Value));
            // Legacy high feed 0 is not taken, so the default 100 stays; the low feed 7 and Z
            // offset 0.2 come from the legacy probe.
            Assert.Equal(("Ohmic", 100d, 7d, 0.2), (seeds[0].Description.Value, seeds[0].HighFeed.Value, seeds[0].LowFeed.Value, seeds[0].Offset.Value.Position.Z));
            Assert.Equal("legacy only", seeds[1].Description.Value);

            // Nothing known at all gives the three default probes.
            var defaults = (IReadOnlyList<ProbeConfig>)rig.Call("BuildProbeSeeds", Inch, Degree, new MachineGpioProbeConfig[0], null);
            Assert.Equal(new[] { 1, 2, 3 }, defaults.Select(p => p.Index.Value));
        }

        [Fact]
        public void AnomalousSavedThcValuesAreRestoredToTheirDefaults()
        {
            using var rig = new MintRig();
            var config = rig.ResolveSimulated();
            var settings = rig.Scope.ApplicationSettings;
            // The scope must be registered before a settings object can be added to it.
            settings.RegisterSettingsScope(config.SettingsScopeName);
            // Kd 99.75, Kp 1000 and a zero threshold are the anomalous values; the voltage
            // tolerance 3 is ordinary.
            settings.AddSettingsObject(new ThcGlobalSettings { CorrectionKd = 99.75, CorrectionKp = 1000, SamplingVelocityThreshold = 0, VoltageTolerance = 3 }, config.SettingsScopeName);

            rig.Call("RegisterPlasmaSettings", config, settings);

            var thc = (ThcGlobalSettings)settings.GetSettingsObject(typeof(ThcGlobalSettings));
            // The first three return to 25, 50 and 0.9, while the tolerance of 3 is kept.
            Assert.Equal((25.0, 50.0, 0.9, 3.0), (thc.CorrectionKd, thc.CorrectionKp, thc.SamplingVelocityThreshold, thc.VoltageTolerance));
        }
    }
}
