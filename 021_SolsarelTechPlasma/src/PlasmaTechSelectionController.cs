/*
 * Holds the current selection and the lists of choices that fit it. Each Select call copies the
 * current state, applies one change and resolves the whole chain again, refilling every exposed
 * list as the tables narrow. Resolution runs under a lock, and a request that does not obtain it
 * is dropped rather than queued. Dispose ends the two table subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using DynamicData;
using ReactiveUI;
using Solsarel.Core;
using Solsarel.Core.Units;

namespace Solsarel.Tech.Plasma
{
    /// <summary>
    /// Picks one cut setting of a repository by narrowing its tables step by step: units, material,
    /// thickness, consumable group, process, plasma gas, shield gas, then the quality within the one
    /// table left. At each step the requested choice is kept when it is still available, else the
    /// previous choice, else the first available one. The edge setting comes from the edge table of
    /// the same material, group and units, or the repository default.
    /// </summary>
    public class PlasmaTechSelectionController : ReactiveObject, IPlasmaTechSelectionController, IDisposable
    {
        /// <summary>
        /// Guards SelectMany, so only one resolve runs at a time.
        /// </summary>
        private readonly object settingLock_ = new object();
        private readonly IDisposable cleanup_;
        private bool disposed_;

        private PlasmaTechSelectionState techSelection_ = new PlasmaTechSelectionState();
        private MaterialProfileType materialProfile_ = MaterialProfileType.Flat;

        private readonly SourceList<UnitDetail> availableLinearUnits_ = new SourceList<UnitDetail>();
        private readonly SourceList<Material> availableMaterials_ = new SourceList<Material>();
        private readonly SourceList<PlasmaProcess> availableProcesses_ = new SourceList<PlasmaProcess>();
        private readonly SourceList<MaterialThicknessWrapper> availableThicknesses_ = new SourceList<MaterialThicknessWrapper>();
        private readonly SourceList<PlasmaQualityWrapper> availableQualities_ = new SourceList<PlasmaQualityWrapper>();
        private readonly SourceList<Gas> availablePlasmaGases_ = new SourceList<Gas>();
        /// <summary>
        /// Unavailable lists hold the repository's groups or gases that no remaining table uses at
        /// that step.
        /// </summary>
        private readonly SourceList<Gas> unavailablePlasmaGases_ = new SourceList<Gas>();
        private readonly SourceList<Gas> availableShieldGases_ = new SourceList<Gas>();
        private readonly SourceList<Gas> unavailableShieldGases_ = new SourceList<Gas>();
        private readonly SourceList<ConsumableGroup> availableConsumableGroups_ = new SourceList<ConsumableGroup>();
        private readonly SourceList<ConsumableGroup> unavailableConsumableGroups_ = new SourceList<ConsumableGroup>();

        public PlasmaTechRepository Repository { get; }

        public PlasmaTechSelectionState TechSelection
        {
            get => techSelection_;
            private set => this.RaiseAndSetIfChanged(ref techSelection_, value);
        }

        public MaterialProfileType MaterialProfile
        {
            get => materialProfile_;
            private set => this.RaiseAndSetIfChanged(ref materialProfile_, value);
        }

        public IObservableList<UnitDetail> AvailableLinearUnits { get; }
        public IObservableList<Material> AvailableMaterials { get; }
        public IObservableList<PlasmaProcess> AvailableProcesses { get; }
        public IObservableList<MaterialThicknessWrapper> AvailableThicknesses { get; }
        public IObservableList<PlasmaQualityWrapper> AvailableQualities { get; }
        public IObservableList<Gas> AvailablePlasmaGases { get; }
        public IObservableList<Gas> UnavailablePlasmaGases { get; }
        public IObservableList<Gas> AvailableShieldGases { get; }
        public IObservableList<Gas> UnavailableShieldGases { get; }
        public IObservableList<ConsumableGroup> AvailableConsumableGroups { get; }
        public IObservableList<ConsumableGroup> UnavailableConsumableGroups { get; }

        public PlasmaTechSelectionController(PlasmaTechRepository repository)
        {
            Repository = repository ?? throw new ArgumentNullException(nameof(repository));

            AvailableLinearUnits = availableLinearUnits_.AsObservableList();
            AvailableMaterials = availableMaterials_.AsObservableList();
            AvailableProcesses = availableProcesses_.AsObservableList();
            AvailableThicknesses = availableThicknesses_.AsObservableList();
            AvailableQualities = availableQualities_.AsObservableList();
            AvailablePlasmaGases = availablePlasmaGases_.AsObservableList();
            UnavailablePlasmaGases = unavailablePlasmaGases_.AsObservableList();
            AvailableShieldGases = availableShieldGases_.AsObservableList();
            UnavailableShieldGases = unavailableShieldGases_.AsObservableList();
            AvailableConsumableGroups = availableConsumableGroups_.AsObservableList();
            UnavailableConsumableGroups = unavailableConsumableGroups_.AsObservableList();

            // Every change of the tables (load, edit, relink) selects the current state again, so
            // the lists and the chosen setting follow the repository.
            cleanup_ = new CompositeDisposable(
                Repository.CutSettingTables.Entities.Connect().Subscribe(_ => SelectMany(TechSelection)),
                Repository.ThcEdgeDetectSettingTables.Entities.Connect().Subscribe(_ => SelectMany(TechSelection)));
        }

        /// <summary>
        /// Every other current choice becomes part of the request, so changing the material
        /// resolves thickness, group and the later steps again against the new material.
        /// </summary>
        public void SelectLinearUnits(UnitDetail unit) => Select(s => s.ActiveLinearUnits = unit);
        public void SelectMaterial(Material m) => Select(s => s.ActiveMaterial = m);
        public void SelectThickness(MaterialThicknessWrapper t) => Select(s => s.ActiveThickness = t);
        public void SelectConsumableGroup(ConsumableGroup group) => Select(s => s.ActiveConsumableGroup = group);
        public void SelectProcess(PlasmaProcess proc) => Select(s => s.ActiveProcess = proc);
        public void SelectPlasmaGas(Gas gas) => Select(s => s.ActivePlasmaGas = gas);
        public void SelectShieldGas(Gas gas) => Select(s => s.ActiveShieldGas = gas);
        public void SelectQuality(PlasmaQualityWrapper quality) => Select(s => s.ActiveQuality = quality);

        public void SelectMany(PlasmaTechSelectionState selections)
        {
            if (selections == null)
                return;

            using (var @lock = new DisposableLock(settingLock_))
            {
                // A call that does not get the lock does nothing, including one made from inside a
                // running resolve.
                if (!@lock.HasLock)
                    return;

                TechSelection = Resolve(selections, TechSelection);
            }
        }

        /// <summary>
        /// The custom setting replaces the chosen one and keeps its own units; the other choices
        /// stay. Its quality shows as custom.
        /// </summary>
        public void AssignCustomSetting(CutSetting setting, UnitDetail settingLinearUnits)
        {
            if (setting == null)
                return;

            var old = TechSelection;
            // Resolve keeps the given setting only when its quality is negative; otherwise the
            // table setting with that quality, if any, is chosen.
            SelectMany(new PlasmaTechSelectionState(old.ActiveMaterial, old.ActiveThickness, old.ActiveConsumableGroup,
                old.ActivePlasmaGas, old.ActiveShieldGas, old.ActiveProcess,
                new PlasmaQualityWrapper(setting.Quality, PlasmaTechStrings.CustomQuality), setting,
                settingLinearUnits, old.ActiveEdgeSetting));
        }

        public void AssignMaterialProfile(MaterialProfileType profile)
        {
            // Only stored; the selection is not resolved again.
            MaterialProfile = profile;
        }

        /// <summary>
        /// Selects the table setting the reference names; false when the repository has none.
        /// </summary>
        public bool AssignSettingFromReference(PlasmaEntryReference reference)
        {
            var setting = Repository.FindSettingByReference(reference, out var table, out var group);
            if (setting == null)
                return false;

            // No edge setting is passed, since Resolve works it out anew.
            SelectMany(new PlasmaTechSelectionState(table.Material,
                new MaterialThicknessWrapper(setting.MaterialThickness, string.Empty), group,
                table.PlasmaGas, table.ShieldGas, table.PlasmaProcess,
                new PlasmaQualityWrapper(setting.Quality, string.Empty), setting, table.LengthUnit));
            // True only when the resolve actually lands on that setting; a choice dropped on the
            // way, for example a group the table does not list, gives false even though the
            // reference was found.
            return ReferenceEquals(TechSelection.ActiveCutSetting, setting) || Equals(TechSelection.ActiveCutSetting, setting);
        }

        private void Select(Action<PlasmaTechSelectionState> change)
        {
            var old = TechSelection;
            var request = new PlasmaTechSelectionState(old.ActiveMaterial, old.ActiveThickness, old.ActiveConsumableGroup,
                old.ActivePlasmaGas, old.ActiveShieldGas, old.ActiveProcess, old.ActiveQuality, old.ActiveCutSetting,
                old.ActiveLinearUnits, old.ActiveEdgeSetting);
            change(request);
            SelectMany(request);
        }

        /// <summary>
        /// Each step fills its exposed list from the tables still left, picks a value and filters
        /// the tables to it, so a later list only offers values reachable under every earlier
        /// choice.
        /// </summary>
        private PlasmaTechSelectionState Resolve(PlasmaTechSelectionState req, PlasmaTechSelectionState old)
        {
            var sel = new PlasmaTechSelectionState();
            // Tables without a material, length unit or settings collection take no part in any
            // step.
            IEnumerable<CutSettingTable> tables = Repository.CutSettingTables.Entities.Items
                .Where(t => t.Material != null && t.LengthUnit != null && t.CutSettings != null)
                .ToList();

            var units = Fill(availableLinearUnits_, tables.Select(t => t.LengthUnit).Distinct());
            sel.ActiveLinearUnits = Pick(units, req.ActiveLinearUnits, old.ActiveLinearUnits);
            tables = tables.Where(t => t.LengthUnit == sel.ActiveLinearUnits).ToList();

            var materials = Fill(availableMaterials_, tables.Select(t => t.Material).Distinct().OrderBy(m => m.Name));
            sel.ActiveMaterial = Pick(materials, req.ActiveMaterial, old.ActiveMaterial);
            tables = tables.Where(t => t.Material == sel.ActiveMaterial).ToList();

            // Thicknesses are sorted and a value is merged into the last kept one when within the
            // cut tolerance, so near-equal values give one entry carrying the smallest of the run.
            var thicknesses = Fill(availableThicknesses_, tables
                .SelectMany(t => t.CutSettings.Entities.Items.Select(s => s.MaterialThickness))
                .OrderBy(x => x)
                .Aggregate(new List<double>(), (list, x) =>
                {
                    if (list.Count == 0 || !list[list.Count - 1].IsEqual(x, CutSetting.CUT_EQUALITY_SCALED_VARIANCE)) list.Add(x);
                    return list;
                })
                .Select(x => new MaterialThicknessWrapper(x, GetThicknessName(sel.ActiveMaterial, x, sel.ActiveLinearUnits))));
            // Matched by value within tolerance rather than through Pick, because the wrappers are
            // created anew on each resolve.
            sel.ActiveThickness = thicknesses.FirstOrDefault(t => IsSameThickness(t, req.ActiveThickness))
                ?? thicknesses.FirstOrDefault(t => IsSameThickness(t, old.ActiveThickness))
                ?? thicknesses.FirstOrDefault();
            // With no thickness left, every later list comes out empty.
            tables = tables.Where(t => sel.ActiveThickness != null && t.CutSettings.Entities.Items.Any(s => IsSameThickness(sel.ActiveThickness, s.MaterialThickness))).ToList();

            // The unavailable groups are drawn from all of the repository's consumable groups.
            var groups = FillWithUnavailable(availableConsumableGroups_, unavailableConsumableGroups_,
                tables.SelectMany(t => t.ConsumableGroups?.Entities.Items ?? Enumerable.Empty<ConsumableGroup>()).Distinct().OrderBy(g => g.Name),
                Repository.ConsumableGroups.Entities.Items);
            sel.ActiveConsumableGroup = Pick(groups, req.ActiveConsumableGroup, old.ActiveConsumableGroup);
            tables = tables.Where(t => t.ConsumableGroups != null && t.ConsumableGroups.Entities.Items.Contains(sel.ActiveConsumableGroup)).ToList();

            // When no remaining table has a process the pick is null and tables with a null
            // process stay in; otherwise they drop out. The gas steps behave the same way.
            var processes = Fill(availableProcesses_, tables.Select(t => t.PlasmaProcess).Where(p => p != null).Distinct().OrderBy(p => p.ProcessIndex));
            sel.ActiveProcess = Pick(processes, req.ActiveProcess, old.ActiveProcess);
            tables = tables.Where(t => t.PlasmaProcess == sel.ActiveProcess).ToList();

            // Both gas steps draw their unavailable lists from the repository's assist gases.
            var plasmaGases = FillWithUnavailable(availablePlasmaGases_, unavailablePlasmaGases_,
                tables.Select(t => t.PlasmaGas).Where(g => g != null).Distinct().OrderBy(g => g.Name), Repository.AssistGases.Entities.Items);
            sel.ActivePlasmaGas = Pick(plasmaGases, req.ActivePlasmaGas, old.ActivePlasmaGas);
            tables = tables.Where(t => t.PlasmaGas == sel.ActivePlasmaGas).ToList();

            var shieldGases = FillWithUnavailable(availableShieldGases_, unavailableShieldGases_,
                tables.Select(t => t.ShieldGas).Where(g => g != null).Distinct().OrderBy(g => g.Name), Repository.AssistGases.Entities.Items);
            sel.ActiveShieldGas = Pick(shieldGases, req.ActiveShieldGas, old.ActiveShieldGas);
            // Several tables may still match; the first in repository order is used.
            var table = tables.FirstOrDefault(t => t.ShieldGas == sel.ActiveShieldGas);

            var settings = table == null ? new List<CutSetting>() :
                table.CutSettings.Entities.Items.Where(s => IsSameThickness(sel.ActiveThickness, s.MaterialThickness)).OrderBy(s => s.Quality).ToList();
            // Each quality's display name is its number as text.
            var qualities = Fill(availableQualities_, settings.Select(s => s.Quality).Distinct().Select(q => new PlasmaQualityWrapper(q, q.ToString())));
            sel.ActiveQuality = Pick(qualities, req.ActiveQuality, old.ActiveQuality);
            // With no quality available the cut setting is null.
            sel.ActiveCutSetting = settings.FirstOrDefault(s => s.Quality == sel.ActiveQuality?.Quality);

            // A custom setting (negative quality) is kept with its own units over the table's.
            if (req.ActiveCutSetting != null && req.ActiveQuality != null && req.ActiveQuality.Quality < 0)
            {
                // The lists built above still come from the table resolution; only the chosen
                // setting, quality and units are replaced.
                sel.ActiveCutSetting = req.ActiveCutSetting;
                sel.ActiveQuality = req.ActiveQuality;
                sel.ActiveLinearUnits = req.ActiveLinearUnits;
            }

            // Worked out after the custom override, so a custom setting's thickness decides the
            // edge setting.
            sel.ActiveEdgeSetting = GetEdgeSetting(sel);
            return sel;
        }

        private ThcEdgeDetectSetting GetEdgeSetting(PlasmaTechSelectionState sel)
        {
            // The chosen setting's thickness comes first, then the thickness choice.
            var thickness = sel.ActiveCutSetting?.MaterialThickness ?? sel.ActiveThickness?.Thickness;
            if (thickness.HasValue)
            {
                var edgeTable = Repository.ThcEdgeDetectSettingTables.Entities.Items.FirstOrDefault(t =>
                    t.Material == sel.ActiveMaterial && t.ConsumableGroup == sel.ActiveConsumableGroup && t.LengthUnit == sel.ActiveLinearUnits);
                // The range is inclusive at both ends and the first listed setting wins: thickness
                // 0.25 with ranges 0–0.25 and 0.25–0.5 picks whichever of the two comes first.
                var edge = edgeTable?.EdgeDetectSettings?.Entities.Items.FirstOrDefault(e =>
                    e.MaterialThicknessMin <= thickness.Value && thickness.Value <= e.MaterialThicknessMax);
                if (edge != null)
                    return edge;
            }
            // Used when there is no thickness, no matching edge table or no range holding the
            // thickness.
            return Repository.DefaultThcEdgeSetting;
        }

        /// <summary>
        /// The gauge name when the material's gauge table holds this thickness (gauges are in
        /// inches), else the value with its unit.
        /// </summary>
        private string GetThicknessName(Material material, double thickness, UnitDetail units)
        {
            // The inch unit is found in the repository by its abbreviation; without it no gauge
            // name is looked up.
            var inch = Repository.LengthUnits.Entities.Items.FirstOrDefault(u => u.Abbreviation.CompareLowerNoWhitespace("in"));
            if (material?.GaugeTable != null && units != null && inch != null)
            {
                // Converts to inches first, for example 3 mm with a factor of 1/25.4 gives about
                // 0.118 in, because gauge thicknesses are in inches.
                var inches = thickness * units.GetConversionTo(inch);
                var gauge = material.GaugeTable.Entities.Items.FirstOrDefault(g => g.Thickness.IsEqual(inches, MaterialThicknessWrapper.MATERIAL_SCALED_VARIANCE));
                if (gauge != null)
                    return gauge.Name;
            }
            // Without a gauge match the text is the value and unit, such as "0.25 in"; a null unit
            // leaves only the number.
            return $"{thickness} {units?.Abbreviation}".Trim();
        }

        private static bool IsSameThickness(MaterialThicknessWrapper wrapper, double thickness) =>
            wrapper != null && wrapper.Thickness.IsEqual(thickness, CutSetting.CUT_EQUALITY_SCALED_VARIANCE);

        /// <summary>
        /// A null on either side never counts as the same thickness.
        /// </summary>
        private static bool IsSameThickness(MaterialThicknessWrapper wrapper, MaterialThicknessWrapper other) =>
            other != null && IsSameThickness(wrapper, other.Thickness);

        private static T Pick<T>(List<T> available, T requested, T previous) where T : class
        {
            // Uses object.Equals, so a null request falls through to the previous choice, and an
            // empty list gives null.
            return available.FirstOrDefault(x => Equals(x, requested))
                ?? available.FirstOrDefault(x => Equals(x, previous))
                ?? available.FirstOrDefault();
        }

        private static List<T> Fill<T>(SourceList<T> target, IEnumerable<T> items)
        {
            var list = items.ToList();
            // The contents are replaced in one Edit, so subscribers get a single changeset per
            // step.
            target.Edit(inner =>
            {
                inner.Clear();
                inner.AddRange(list);
            });
            return list;
        }

        private static List<T> FillWithUnavailable<T>(SourceList<T> available, SourceList<T> unavailable, IEnumerable<T> items, IEnumerable<T> all)
        {
            var list = Fill(available, items);
            // Items of the full set missing from the available list go to the unavailable one.
            Fill(unavailable, all.Where(x => !list.Contains(x)));
            return list;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Calls after the first do nothing.
            if (!disposed_)
            {
                if (disposing)
                {
                    cleanup_.Dispose();
                }

                disposed_ = true;
            }
        }
    }
}
