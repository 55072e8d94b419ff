/*
 * Holds a plasma technology database: consumables, materials, assist gases, processes, length
 * units, consumable groups, cut setting tables and THC edge-detect tables, each in its own entity
 * repository, with the later repositories built over the earlier ones. The constructor creates
 * them in dependency order and then merges description property changes and every child
 * repository's EntitiesChanged event into one subscription that sets UnsavedChanges to true.
 * Nothing in this class sets the flag back to false. FindSettingByReference resolves a reference
 * to a cut setting, its table and its consumable group. Dispose releases the subscriptions made in
 * the constructor.
 */
using System;
using System.Reactive.Disposables; 
using System.Reactive.Concurrency;
using ReactiveUI;
using Solsarel.Core.Files;
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using Newtonsoft.Json;
using System.Reactive.Linq; 
using System.Linq;
using Solsarel.Core;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// JSON reading and writing go through PlasmaTechDbJsonConverter.
    /// </summary>
    [JsonConverter(typeof(PlasmaTechDbJsonConverter))]
    public class PlasmaTechRepository : ReactiveObject, IFileSerializableObject, IDisposable,
        IPlasmaTechEntity
    {
        /// <summary>
        /// Holds the connection of the published flag stream and the merged change subscription,
        /// both released together in Dispose(bool).
        /// </summary>
        private readonly IDisposable cleanup_;
        private bool disposed_;

        /// <summary>
        /// Becomes true on any description or child-repository change; only a caller assigning
        /// UnsavedChanges can clear it.
        /// </summary>
        private bool unsavedChanges_;

        public bool UnsavedChanges
        {
            get => unsavedChanges_;
            set => this.RaiseAndSetIfChanged(ref unsavedChanges_, value);
        }

        /// <summary>
        /// Built once in the constructor; a new subscriber gets the latest flag value first, then
        /// each later change.
        /// </summary>
        public IObservable<bool> UnsavedChangesObs { get; private set; }

        private string path_;
        public string Path
        {
            get => path_;
            set => this.RaiseAndSetIfChanged(ref path_, value);
        }

        /// <summary>
        /// Version reports this constant for every instance.
        /// </summary>
        public const double FILE_VERSION = 3.0;
        public string TypeString => GetType().FullName;

        public double Version => FILE_VERSION; 

        /// <summary>
        /// Initial value of DefaultThcEdgeSetting; replacing it raises a property change but is not
        /// among the sources that set UnsavedChanges.
        /// </summary>
        private ThcEdgeDetectSetting defaultThcEdgeSetting_ = new ThcEdgeDetectSetting(-1, 0, double.MinValue, double.MaxValue, 300.0, 0.075, 25.0);
        /// <summary>
        /// Passes a null unit provider on to LinearUnitRepository.
        /// </summary>
        internal PlasmaTechRepository() : this(null) { }

        public PlasmaTechRepositoryDescription Description { get; private set; }

        public IUniqueEntityRepository<Consumable> Consumables { get; }

        public IUniqueEntityRepository<Material> Materials { get; }

        public IUniqueEntityRepository<Gas> AssistGases { get; }

        public IUniqueEntityRepository<ConsumableGroup> ConsumableGroups { get; }

        public IUniqueEntityRepository<PlasmaProcess> PlasmaProcesses { get; }

        public IUniqueEntityRepository<CutSettingTable> CutSettingTables { get; }

        public IUniqueEntityRepository<UnitDetail> LengthUnits { get; }

        public IUniqueEntityRepository<ThcEdgeDetectSettingTable> ThcEdgeDetectSettingTables { get; }

        public ThcEdgeDetectSetting DefaultThcEdgeSetting
        {
            get => defaultThcEdgeSetting_;
            set => this.RaiseAndSetIfChanged(ref defaultThcEdgeSetting_, value);
        }

        public PlasmaTechRepository(IUnitDetailProvider unitProvider)
        {
            Description = new PlasmaTechRepositoryDescription();
            Consumables = new InMemoryUniqueEntityRepository<Consumable>();
            Materials = new InMemoryUniqueEntityRepository<Material>();
            AssistGases = new InMemoryUniqueEntityRepository<Gas>();
            LengthUnits = new LinearUnitRepository(unitProvider);
            PlasmaProcesses = new InMemoryUniqueEntityRepository<PlasmaProcess>();
            // Order matters: ConsumableGroups wraps Consumables, and the two table repositories
            // take the groups, materials, units, gases and processes, so those must already exist.
            ConsumableGroups = new ConsumableGroupRepository(Consumables);
            CutSettingTables = new CutSettingTableRepository(ConsumableGroups, Materials, LengthUnits, AssistGases, PlasmaProcesses);
            ThcEdgeDetectSettingTables = new ThcEdgeDetectSettingTableRepository(ConsumableGroups, Materials, LengthUnits);

            // Publish with an initial value keeps the latest flag for late subscribers; the stream
            // stays idle until Connect below.
            var unsavedChangesObs = this.WhenAnyValue(x => x.UnsavedChanges)
                .StartWith(new[] { false }).ObserveOn(Scheduler.Immediate)
                .Publish(unsavedChanges_);
            UnsavedChangesObs = unsavedChangesObs;

            // Description is assigned only above, so this handler stays bound to the one
            // description object.
            var descrObs = Observable.FromEventPattern<System.ComponentModel.PropertyChangedEventHandler, System.ComponentModel.PropertyChangedEventArgs>(h => { Description.PropertyChanged += h; }, h => { Description.PropertyChanged -= h; });

            // Each source maps to true; RaiseAndSetIfChanged raises nothing when the flag is
            // already true.
            var c2 = Observable.Merge(
                    descrObs.Select(_ => true),
                    GetChildUnsavedObservable(Consumables),
                    GetChildUnsavedObservable(Materials),
                    GetChildUnsavedObservable(AssistGases),
                    GetChildUnsavedObservable(LengthUnits),
                    GetChildUnsavedObservable(PlasmaProcesses),
                    GetChildUnsavedObservable(ConsumableGroups),
                    GetChildUnsavedObservable(CutSettingTables),
                    GetChildUnsavedObservable(ThcEdgeDetectSettingTables)
                    )
                .Subscribe(_ => UnsavedChanges = true);


            var c1 = new CompositeDisposable();
            c1.Add(unsavedChangesObs.Connect());
            c1.Add(c2);
            cleanup_ = c1;
        }

        public CutSetting GetSettingByReference(PlasmaEntryReference key)
        {
            // Callers of this overload get only the setting; the matching table and group are
            // discarded.
            return FindSettingByReference(key, out _, out _);
        }

        /// <summary>
        /// The first setting of a table whose material (name or abbreviation), process (when the
        /// reference names one) and a consumable group match the reference, at its thickness and,
        /// when the reference names one, its quality; names compare ignoring case and whitespace.
        /// </summary>
        internal CutSetting FindSettingByReference(PlasmaEntryReference key, out CutSettingTable table, out ConsumableGroup group)
        {
            table = null;
            group = null;
            if (key == null)
            {
                return null;
            }

            // Tables are tried in enumeration order and the first full match wins.
            foreach (var t in CutSettingTables.Entities.Items)
            {
                if (t.Material == null || !(t.Material.Name.CompareLowerNoWhitespace(key.Material) || t.Material.Abbreviation.CompareLowerNoWhitespace(key.Material)))
                {
                    continue;
                }
                // An empty key.Process skips this filter; otherwise a table with no process never
                // matches.
                if (!string.IsNullOrEmpty(key.Process) && !(t.PlasmaProcess?.Name.CompareLowerNoWhitespace(key.Process) ?? false))
                {
                    continue;
                }
                var g = t.ConsumableGroups?.Entities.Items.FirstOrDefault(x => x.Name.CompareLowerNoWhitespace(key.ConsumableGroupAlias));
                // Thickness matches within CUT_EQUALITY_SCALED_VARIANCE. With key.Quality -1 any
                // quality passes and the lowest Quality is taken; with key.Quality 2 only quality
                // 2 settings pass.
                var setting = t.CutSettings?.Entities.Items
                    .Where(x => x.MaterialThickness.IsEqual(key.Thickness, CutSetting.CUT_EQUALITY_SCALED_VARIANCE) && (key.Quality < 0 || x.Quality == key.Quality))
                    .OrderBy(x => x.Quality)
                    .FirstOrDefault();
                // A table is used only when both the group alias and a setting match; otherwise
                // the search moves on to the next table.
                if (g != null && setting != null)
                {
                    table = t;
                    group = g;
                    return setting;
                }
            }
            return null;
        }

        private IObservable<bool> GetChildUnsavedObservable(IUniqueEntityRepository repo)
        {
            // Each EntitiesChanged raise yields true; the handler is detached when the merged
            // subscription is disposed.
            return Observable.FromEventPattern(h => { repo.EntitiesChanged += h; }, h => { repo.EntitiesChanged -= h; }).Select(_ => true);
        }

        /// <summary>
        /// The casts rely on the concrete types created in the constructor; links are refreshed
        /// after the units are assigned.
        /// </summary>
        internal void AssignStaticUnits(IUnitDetailProvider unitProvider)
        {
            ((LinearUnitRepository) LengthUnits).AssignStaticUnits(unitProvider);
            ((CutSettingTableRepository) CutSettingTables).UpdateLinks();
        }


        /// <summary>
        /// The serializer is handed the repository itself.
        /// </summary>
        public object GetSerializableObject() => this;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing.
            if (!disposed_)
            {
                if (disposing)
                    cleanup_.Dispose();
                
                disposed_ = true; 
            }
        }
    }

 
}
