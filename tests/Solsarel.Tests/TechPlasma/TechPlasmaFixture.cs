/*
 * Helpers shared by the plasma tests: schedulers and a clipboard that need no UI, one unit
 * provider and one JSON serializer, a temp-folder maker, and CreateRepository. CreateRepository
 * builds a new repository on each call. It adds consumables, material, gases, process and group
 * first, then fetches each by the id returned. This way the tables built last refer to the
 * instances the repository holds.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Subjects;
using Solsarel.Core;
using Solsarel.Core.Clipboard;
using Solsarel.Core.Reactive;
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using Solsarel.Tech.Plasma;

namespace Solsarel.Tests.TechPlasma
{
    /// <summary>Schedulers for tests: UI work at once, delays on the pool.</summary>
    public class TestSchedulers : ISchedulerProvider
    {
        /// <summary>
        /// Runs dispatcher work inline, so view model updates finish before a test's next line.
        /// </summary>
        public IScheduler Dispatcher => Scheduler.Immediate;
        public IScheduler Immediate => Scheduler.Immediate;
        public IScheduler Default => Scheduler.Default;
    }

    public class TestClipboard : IClipboardService
    {
        /// <summary>
        /// Starts with the empty string and replays the latest text to each new subscriber, and
        /// SetClipboardText pushes new text through it.
        /// </summary>
        private readonly BehaviorSubject<string> text_ = new BehaviorSubject<string>(string.Empty);
        public string ClipboardText => text_.Value;
        public IObservable<string> ClipboardTextObs => text_;
        public void SetClipboardText(string text) => text_.OnNext(text);
    }

    /// <summary>
    /// A repository with one entity of each kind: table "MS 130A" (mild steel, O2/Air, process
    /// "Standard", group "130A" of nozzle and shield, inches) with 0.25 at qualities 1 and 2 and
    /// 0.5 at quality 1, and an edge table for 0..0.3.
    /// </summary>
    public static class TechPlasmaFixture
    {
        /// <summary>
        /// Static and shared by every test, so they must not carry state from one test to the next.
        /// </summary>
        public static readonly DefaultUnitDetailProvider Units = new DefaultUnitDetailProvider();
        public static readonly JsonObjectSerializer Serializer = new JsonObjectSerializer();

        public static string NewTempDir()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call makes its own
            // folder.
            var dir = Path.Combine(Path.GetTempPath(), "p021-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Only id, thickness, quality and voltage vary. The rest are fixed, such as the 0.06 that
        /// the override test reads back as 1.524 mm of cut height.
        /// </summary>
        public static CutSetting Setting(int id, double thickness, int quality, double voltage) =>
            new CutSetting(id, 1, thickness, quality, 0.15, 0.5, 0.06, 100, voltage, 0.08, 0.5, 0.2, 130, "90", "40");

        public static PlasmaTechRepository CreateRepository()
        {
            var repo = new PlasmaTechRepositoryFactory(Units, Serializer).CreateDefault();
            repo.Description.Id = 7;
            repo.Description.Name = "HPR";
            repo.Description.Manufacturer = "Acme";

            // An id of -1 has the repository assign one, and AddOrUpdate returns it, or -1 on a
            // collision.
            var nozzle = repo.Consumables.AddOrUpdate(new Consumable(-1, 1, "Nozzle", "Acme", "Nozzle", "N1"));
            var shield = repo.Consumables.AddOrUpdate(new Consumable(-1, 1, "Shield", "Acme", "Shield", "S1"));
            // This gauge table goes into the material, and the file test reads "1/4" back from it.
            var gauges = new InMemoryUniqueEntityRepository<MaterialGauge>(new[] { new MaterialGauge(1, 0, "1/4", 0.25) });
            var material = repo.Materials.GetById(repo.Materials.AddOrUpdate(new Material(-1, 1, "Mild Steel", "MS", gauges)));
            var o2 = repo.AssistGases.GetById(repo.AssistGases.AddOrUpdate(new Gas(-1, 1, "Oxygen", "O2")));
            var air = repo.AssistGases.GetById(repo.AssistGases.AddOrUpdate(new Gas(-1, 1, "Air", "Air")));
            var process = repo.PlasmaProcesses.GetById(repo.PlasmaProcesses.AddOrUpdate(new PlasmaProcess(-1, 1, "Standard", 1)));
            // The members are the repository's own consumables, fetched by id, so removing one
            // from Consumables also reaches this group.
            var members = new InMemoryUniqueEntityRepository<Consumable>(new[] { repo.Consumables.GetById(nozzle), repo.Consumables.GetById(shield) });
            var group = repo.ConsumableGroups.GetById(repo.ConsumableGroups.AddOrUpdate(new ConsumableGroup(-1, 1, "130A", members)));
            var inch = repo.LengthUnits.Entities.Items.Single(u => u.Abbreviation == "in");

            // Three settings: 0.25 in at qualities 1 and 2, and 0.5 in at quality 1. Setting 1,
            // with voltage 120, is the one the selection test finds active.
            repo.CutSettingTables.AddOrUpdate(new CutSettingTable(-1, 1, "MS 130A", inch, material, o2, air, process,
                new InMemoryUniqueEntityRepository<ConsumableGroup>(new[] { group }),
                new InMemoryUniqueEntityRepository<CutSetting>(new[] { Setting(1, 0.25, 1, 120), Setting(2, 0.25, 2, 125), Setting(3, 0.5, 1, 140) })));
            // This table shares the material and the group with the cut table, so removing the
            // material removes it as well.
            repo.ThcEdgeDetectSettingTables.AddOrUpdate(new ThcEdgeDetectSettingTable(-1, 1, "MS edges", inch, material, group,
                new InMemoryUniqueEntityRepository<ThcEdgeDetectSetting>(new[] { new ThcEdgeDetectSetting(1, 1, 0.0, 0.3, 250, 0.05, 20) })));
            return repo;
        }
    }
}
