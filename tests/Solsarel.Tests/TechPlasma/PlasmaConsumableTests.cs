/*
 * Tests the consumable side of the plasma technology data: alias repositories written to and read
 * back from files, selection of a cut setting from program comments, and counting torch use
 * against the active consumable alias. Repositories come from TechPlasmaFixture. Timing is driven
 * by hand through Subjects, so sync and log writes happen only when a test calls OnNext.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Solsarel.Core.Files.MultiDocument;
using Solsarel.Tech.Plasma.Gui;
using Solsarel.Tech.Plasma;
using Xunit;
using static Solsarel.Tests.TechPlasma.TechPlasmaFixture;

namespace Solsarel.Tests.TechPlasma
{
    public class PlasmaConsumableTests
    {
        [Fact]
        public void AliasRepositoryRoundTripKeepsOneOpenAliasPerGroup()
        {
            var repo = CreateRepository();
            var aliases = new FileConsumableGroupAliasRepository();
            // Assigning the parent creates one open alias, named 130A, for the fixture's single
            // consumable group.
            aliases.AssignParentRepository(repo);
            var group = repo.ConsumableGroups.Entities.Items.Single();
            var open = aliases.Aliases.Entities.Items.Single();
            Assert.Equal("130A", open.Name);
            // A finalized alias with 900 pierces, 60000 ms of cut time and its own uuid is added
            // next to the open one.
            aliases.Aliases.AddOrUpdate(new ConsumableGroupAlias(5, 1, "Old set", "u-1", true, 900, 60000, group));
            aliases.Path = Path.Combine(NewTempDir(), "7.jdcgar");
            new FileConsumableGroupAliasRepositorySerializer(Serializer).Serialize(aliases);

            // Read back from disk, the repository keeps parent id 7 but must be reattached to the
            // tech repository, after which every alias points at the very same group instance.
            var loaded = new FileConsumableGroupAliasRepositoryFactory(Serializer).Create(aliases.Path);
            Assert.Equal(7, loaded.ParentRepositoryId);
            loaded.AssignParentRepository(repo);

            Assert.Equal(2, loaded.Aliases.Count);
            var old = loaded.Aliases.Entities.Items.Single(a => a.Finalized);
            Assert.Equal((900, 60000L, "u-1"), (old.PierceCount, old.CutTimeMs, old.Uuid));
            Assert.All(loaded.Aliases.Entities.Items, a => Assert.Same(group, a.AliasedGroup));
        }

        [Fact]
        public void ProgramCommentsSelectTheReferencedSetting()
        {
            var repo = CreateRepository();
            var manager = new MultiplePlasmaTechRepositoryManager(new TestSchedulers());
            manager.RegisterPlasmaTechRepository(repo);
            var ops = new[] { '=' };

            // Without thickness and consumables, the comments give no reference.
            Assert.Null(PlasmaEntryReference.ParseFromComments(new[] { "(PLASMA = HPR)", "(MATERIAL = Mild Steel)" }, ops));
            var reference = PlasmaEntryReference.ParseFromComments(
                new[] { "(PLASMA = HPR)", "(MATERIAL = mild steel)", "(THICKNESS = 0.25)", "(CONSUMABLES = 130a)", "(QUALITY = 2)" }, ops);

            // Material and consumable names match regardless of case; the reference selects the
            // 1/4 thickness entry with 125 V, qualities 1 and 2, and the table's shield gas.
            Assert.True(manager.AssignPlasmaSelection(reference));
            var selection = manager.TechSelection;
            Assert.Equal(125, selection.ActiveCutSetting.Voltage);
            Assert.Equal("1/4", selection.ActiveThickness.FriendlyName);
            Assert.Equal(new[] { 1, 2 }, manager.ActiveTechSelectionController.AvailableQualities.Items.Select(q => q.Quality));
            Assert.Equal(250, selection.ActiveEdgeSetting.PositiveSlope);
            Assert.Same(repo.CutSettingTables.GetById(1).ShieldGas, selection.ActiveShieldGas);

            // Thickness 0.3 matches no entry, so the selection is refused.
            Assert.False(manager.AssignPlasmaSelection(PlasmaEntryReference.ParseFromComments(
                new[] { "(MATERIAL = Mild Steel)", "(THICKNESS = 0.3)", "(CONSUMABLES = 130A)" }, ops)));
        }

        [Fact]
        public void TorchUseIsCountedRetiredAndWritten()
        {
            var dir = NewTempDir();
            var repo = CreateRepository();
            var manager = new MultiplePlasmaTechRepositoryManager(new TestSchedulers());
            var techWorkspace = new MultiDocumentWorkspace<PlasmaTechRepository>(new TestSchedulers());
            var aliasWorkspace = new MultiDocumentWorkspace<FileConsumableGroupAliasRepository>(new TestSchedulers());
            // The handler watches the tech workspace: adding the repository opens an alias
            // repository in the alias workspace at dir/p plus the repository id plus the suffix,
            // and makes it the active consumable controller's repository.
            new PlasmaTechRepositoryRegistrationHandler(manager, techWorkspace, aliasWorkspace,
                new FileConsumableGroupAliasRepositoryFactory(Serializer), dir + "/p", "_alias.jdcgar");
            techWorkspace.Add(repo);
            var aliases = aliasWorkspace.Documents.Items.Single();
            Assert.Same(aliases, manager.ActiveConsumableController.AliasRepository);
            manager.ActiveConsumableController.SelectConsumableGroup(repo.ConsumableGroups.Entities.Items.Single());
            var syncTick = new Subject<long>();
            var logTick = new Subject<long>();
            var logger = new ConsumableGroupUsageLogger(dir, logTick);
            var usage = new PlasmaConsumableUsageController(new TestSchedulers(), manager,
                new FileConsumableGroupAliasRepositorySerializer(Serializer), syncTick, logger);

            var start = DateTime.UtcNow;
            // Two on/off cycles, 0–1500 ms and 2000–2500 ms, give 2 pierces and 1500 + 500 = 2000
            // ms of cut time.
            usage.Execute(new PlasmaTorchStatusUpdateCommand(start, true));
            usage.Execute(new PlasmaTorchStatusUpdateCommand(start.AddMilliseconds(1500), false));
            usage.Execute(new PlasmaTorchStatusUpdateCommand(start.AddSeconds(2), true));
            usage.Execute(new PlasmaTorchStatusUpdateCommand(start.AddMilliseconds(2500), false));
            syncTick.OnNext(0);
            logTick.OnNext(0);

            var counted = aliases.Aliases.Entities.Items.Single();
            Assert.Equal((2, 2000L), (counted.PierceCount, counted.CutTimeMs));
            var log = JsonConvert.DeserializeObject<ConsumableUsageLogData>(File.ReadAllText(logger.LogFilePath));
            // The log holds two entries, both for repository 7.
            Assert.Equal(new[] { 7, 7 }, log.Entries.Select(e => e.RepositoryId));

            // Resetting finalizes the counted alias and starts a fresh open one at 0 pierces;
            // SyncAliasesToFile then writes both to the alias file.
            usage.ResetActiveConsumable();
            var fresh = manager.SelectedConsumables.ActiveConsumables;
            Assert.Equal((0, false), (fresh.PierceCount, fresh.Finalized));
            usage.SyncAliasesToFile();

            var saved = new FileConsumableGroupAliasRepositoryFactory(Serializer).Create(aliases.Path);
            var retired = saved.Aliases.Entities.Items.Single(a => a.Finalized);
            Assert.Equal((2, 2000L), (retired.PierceCount, retired.CutTimeMs));
            Assert.Equal(2, saved.Aliases.Count);
            Assert.Equal(Path.GetFullPath(Path.Combine(dir, "p7_alias.jdcgar")), Path.GetFullPath(aliases.Path));
        }
    }
}
