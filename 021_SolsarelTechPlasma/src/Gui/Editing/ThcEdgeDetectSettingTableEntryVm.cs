/*
 * Edits THC edge-detect setting tables and keeps a set of pickers in step with the selected table.
 * When the repository model changes, the consumable group, material and unit repositories it
 * depends on are found and loaded into the pickers. Selecting a table loads its edge settings into
 * a child editor, sets the pickers and name from the table, and watches those settings so edits
 * mark the repository as changed. Changing the name, material, group or unit builds a new
 * ThcEdgeDetectSettingTable from the old values plus the changed field, then assigns it to the
 * selected table's view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using DynamicData;
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Unique;
using Solsarel.Core.Units;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    public class ThcEdgeDetectSettingTableEntryVm : UniqueEntityEntryVm<ThcEdgeDetectSettingTable>
    {
        #region -- Public Properties --

        /// <summary>
        /// Holds unit abbreviations taken from the model's units dependency. The list is replaced
        /// on each model change and is empty when there is none.
        /// </summary>
        public ReadOnlyCollection<string> AvailableUnitsVm
        {
            get => availableUnitsVm_;
            private set => this.RaiseAndSetIfChanged(ref availableUnitsVm_, value);
        }
        /// <summary>
        /// Holds an abbreviation from AvailableUnitsVm, not a unit object; repoUnits_ resolves it
        /// back to a UnitDetail.
        /// </summary>
        public string SelectedUnitsVm
        {
            get => selectedUnitsVm_;
            set => this.RaiseAndSetIfChanged(ref selectedUnitsVm_, value);
        }

        public UniqueEntityRepositoryVm<Material> AvailableMaterialsVm { get; }
        public UniqueEntityRepositoryVm<ConsumableGroup> AvailableGroupsVm { get; }
        public UniqueEntityEntryVm<ThcEdgeDetectSetting> SelectedTableEdgeSettingsVm { get; }

        public string TableNameTitle => Translator.Translate("Table Name");
        public string SelectedTableNameVm
        {
            get => selectedTableNameVm_;
            set
            {
                this.RaiseAndSetIfChanged(ref selectedTableNameVm_, value);
                this.RaisePropertyChanged(nameof(SelectedTableDetailHeader));
            }
        }

        public string SelectedTableDetailHeader
        {
            get
            {
                // A null, empty or whitespace-only name shows the "No table selected" text.
                if (!string.IsNullOrWhiteSpace(SelectedTableNameVm))
                    return Translator.Translate("Table Details: ") + selectedTableNameVm_;
                return Translator.Translate("No table selected");
            }
        }

        public string TableMaterialTitle => Translator.Translate("Material");
        public string TableConsumableGroupTitle => Translator.Translate("Consumable Group");
        public string TableUnitsTitle => Translator.Translate("Units");

        #endregion

        #region -- Data --

        /// <summary>
        /// Holds the Id of the last selected table, or -1 for none. When the selection becomes
        /// null, this Id is used to reselect the same table if it is still listed.
        /// </summary>
        private int oldSelectedTableId_ = -1;

        /// <summary>
        /// Holds the subscription to the selected table's edge-setting changes. It is replaced on
        /// each selection so that only one table is watched at a time.
        /// </summary>
        private IDisposable selectedVmSub_;
        /// <summary>
        /// Set when a new subscription starts so that the first changeset after Connect counts as
        /// the initial load and does not mark the model as changed.
        /// </summary>
        private bool firstLoad_;

        private ReadOnlyCollection<string> availableUnitsVm_;
        /// <summary>
        /// Kept so the unit subscription can turn a selected abbreviation back into the matching
        /// UnitDetail.
        /// </summary>
        private IUniqueEntityRepository<UnitDetail> repoUnits_;
        private string selectedUnitsVm_;
        private string selectedTableNameVm_;

        #endregion

        #region -- Client Interface --

        public ThcEdgeDetectSettingTableEntryVm(PlasmaTechEditingVmCommonServices vmScope)
            : base(vmScope)
        {
            Title = Translator.Translate("THC Edge Tables");

            // The picker and entry child view models share this view model's services scope.
            AvailableGroupsVm = new UniqueEntityRepositoryVm<ConsumableGroup>(vmScope);
            AvailableMaterialsVm = new UniqueEntityRepositoryVm<Material>(vmScope);
            SelectedTableEdgeSettingsVm = new UniqueEntityEntryVm<ThcEdgeDetectSetting>(vmScope)
            {
                Title = Translator.Translate("Edge Table Entries"),
            };

            this.WhenActivated(disposables =>
            {
                #region -- React to Model --

                // Each model change rebuilds the picker sources from scratch. A null model gives
                // null picker repositories, a null units repository and an empty unit list.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model =>
                    {
                        IUniqueEntityRepository<ConsumableGroup> repoCGroup = null;
                        IUniqueEntityRepository<Material> repoMaterials = null;
                        IUniqueEntityRepository<UnitDetail> reUnits = null;
                        var unitNames = new List<string>();

                        if (model != null)
                        {
                            var mpdo = model.GetDependsOn();
                            // For each of the three kinds of repository, the first dependency
                            // assignable to it is used, and the others are ignored.
                            var dependsonCgroups = (mpdo.FirstOrDefault(x =>
                                    typeof(IUniqueEntityRepository<ConsumableGroup>).IsAssignableFrom(x.GetType()))
                                as IUniqueEntityRepository<ConsumableGroup>);
                            if (dependsonCgroups != null) repoCGroup = dependsonCgroups;
                            var dependsonMaterials = (mpdo.FirstOrDefault(x =>
                                    typeof(IUniqueEntityRepository<Material>).IsAssignableFrom(x.GetType()))
                                as IUniqueEntityRepository<Material>);
                            if (dependsonMaterials != null) repoMaterials = dependsonMaterials;
                            var unitsRepo = (mpdo.FirstOrDefault(x =>
                                    typeof(IUniqueEntityRepository<UnitDetail>).IsAssignableFrom(x.GetType()))
                                as IUniqueEntityRepository<UnitDetail>);
                            if (unitsRepo != null)
                            {
                                reUnits = unitsRepo;
                                // Names are added in the order the entities' Items are enumerated.
                                // For example, a units repository holding "mm" and "in" gives the
                                // list ["mm", "in"].
                                foreach (var u in unitsRepo.Entities.Items)
                                    unitNames.Add(u.Abbreviation);
                            }
                        }

                        AvailableMaterialsVm.AssignModel(repoMaterials);
                        AvailableGroupsVm.AssignModel(repoCGroup);
                        if (reUnits != null) repoUnits_ = reUnits;
                        else repoUnits_ = null;
                        AvailableUnitsVm = unitNames.AsReadOnly();
                    })
                    .DisposeWith(disposables);

                #endregion

                #region -- Respond to selected table changes (load entries) --

                // Loads the newly selected table into the child editor and pickers, then moves the
                // change watch to that table.
                this.WhenAnyValue(x => x.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(vm =>
                    {
                        if (vm == null)
                        {
                            // A null selection loads nothing. If a table was selected before, the
                            // table with the same Id is found in EditableVms and selected again,
                            // and that new assignment re-enters this handler.
                            if (oldSelectedTableId_ >= 0)
                                SelectedVm = EditableVms.FirstOrDefault(x =>
                                    (x.ModelObject as ThcEdgeDetectSettingTable).Id == oldSelectedTableId_);
                            return;
                        }

                        IUniqueEntityRepository<ThcEdgeDetectSetting> edgeSetings = null;
                        Material mat = null;
                        ConsumableGroup cgroup = null;
                        string tname = null;
                        int tid = -1;
                        UnitDetail units = null;

                        if (vm is ThcEdgeDetectSettingTableVm thcEdgeVm)
                        {
                            // The Id stays -1 when the selection is not a
                            // ThcEdgeDetectSettingTableVm or has no model, so there is nothing to
                            // restore later.
                            tid = thcEdgeVm.Model?.Id ?? -1;

                            tname = thcEdgeVm.Model?.Name;
                            cgroup = thcEdgeVm.Model?.ConsumableGroup;
                            edgeSetings = thcEdgeVm.Model?.EdgeDetectSettings;
                            mat = thcEdgeVm.Model?.Material;
                            units = thcEdgeVm.Model?.LengthUnit;
                        }

                        // Passing null edge settings clears the entries editor.
                        SelectedTableEdgeSettingsVm.AssignModel(edgeSetings);
                        SelectedTableNameVm = tname;
                        // Setting the picker, unit and name values here also fires the change
                        // subscriptions below. Those return early because the values already match
                        // the table's model, so loading a table does not rebuild it.
                        AvailableMaterialsVm.SelectedVm = mat != null
                            ? AvailableMaterialsVm.EditableVms.FirstOrDefault(x =>
                                (x.ModelObject as Material) == mat)
                            : null;
                        AvailableGroupsVm.SelectedVm = cgroup != null
                            ? AvailableGroupsVm.EditableVms.FirstOrDefault(x =>
                                (x.ModelObject as ConsumableGroup) == cgroup)
                            : null;
                        // The first available abbreviation matched by
                        // StringExtensions.CompareLowerNoWhitespace against the table's unit
                        // abbreviation is chosen; otherwise the value is null.
                        SelectedUnitsVm = units != null
                            ? AvailableUnitsVm.FirstOrDefault(x => StringExtensions.CompareLowerNoWhitespace(x, units.Abbreviation))
                            : null;
                        oldSelectedTableId_ = tid;

                        // The previous table's watch is disposed first, so edits in tables no
                        // longer selected stop marking the model as changed.
                        if (selectedVmSub_ != null)
                        {
                            selectedVmSub_.Dispose();
                            selectedVmSub_ = null;
                        }

                        // No watch is set up unless both the selected table's settings and the
                        // repository model are present.
                        if (SelectedTableEdgeSettingsVm.Model != null && Model != null)
                        {
                            firstLoad_ = true;

                            // Subscribe to any modifications made to the edge settings of a
                            // particular table. We need to mark the Model (table repo) as changed
                            // in case the user just made changes and hasn't yet switched tables
                            // (saving the model) or triggered a save (System event).
                            selectedVmSub_ = SelectedTableEdgeSettingsVm.Model.Entities
                                .Connect()
                                .Subscribe(_ =>
                                {
                                    // Every changeset after the first marks the repository model
                                    // as changed.
                                    if (!firstLoad_) Model.NotifyEntitiesChanged();
                                    firstLoad_ = false;
                                });
                        }
                    })
                    .DisposeWith(disposables);

                #endregion

                #region -- Respond to table meta changes for selected table --

                // The throttle applies only the last name entered within 250 ms of the previous
                // change, so typing does not rebuild the table on every key.
                this.WhenAnyValue(x => x.SelectedTableNameVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Throttle(TimeSpan.FromMilliseconds(250))
                    .Subscribe(name =>
                    {
                        if (SelectedVm is ThcEdgeDetectSettingTableVm vm)
                        {
                            // If the name already matches the table, the table is not rebuilt.
                            // This is the case when the name was just loaded from the selected
                            // table.
                            if (vm.Model != null && vm.Model.Name == name) return;
                            // The table is rebuilt with its Id and Revision kept, or 0 for each
                            // when there is no model. A null name keeps the old name, and every
                            // other field is copied unchanged.
                            vm.AssignModel(new ThcEdgeDetectSettingTable(vm.Model?.Id ?? 0, vm.Model?.Revision ?? 0, name ?? vm.Model?.Name
                                , vm.Model?.LengthUnit, vm.Model?.Material, vm.Model?.ConsumableGroup, vm.Model?.EdgeDetectSettings));
                        }
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.AvailableMaterialsVm.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(ptvm =>
                    {
                        // Only a MaterialVm selection is applied. Clearing the picker to null
                        // leaves the table's material as it is.
                        if (ptvm is MaterialVm matvm)
                        {
                            if (SelectedVm is ThcEdgeDetectSettingTableVm vm)
                            {
                                if (vm.Model != null && vm.Model.Material == matvm.Model)
                                    return;
                                // The replacement keeps every field of the table except the
                                // material.
                                vm.AssignModel(new ThcEdgeDetectSettingTable(vm.Model?.Id ?? 0, vm.Model?.Revision ?? 0, vm.Model?.Name
                                    , vm.Model?.LengthUnit, matvm?.Model ?? vm.Model?.Material, vm.Model?.ConsumableGroup, vm.Model?.EdgeDetectSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.AvailableGroupsVm.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(ptvm =>
                    {
                        // This is the consumable group version of the material handler: a null or
                        // non-ConsumableGroupVm selection leaves the table unchanged, and an equal
                        // group returns early.
                        if (ptvm is ConsumableGroupVm matvm)
                        {
                            if (SelectedVm is ThcEdgeDetectSettingTableVm vm)
                            {
                                if (vm.Model != null && vm.Model.ConsumableGroup == matvm.Model)
                                    return;
                                vm.AssignModel(new ThcEdgeDetectSettingTable(vm.Model?.Id ?? 0, vm.Model?.Revision ?? 0, vm.Model?.Name
                                    , vm.Model?.LengthUnit, vm.Model?.Material, matvm?.Model ?? vm.Model?.ConsumableGroup, vm.Model?.EdgeDetectSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                this.WhenAnyValue(x => x.SelectedUnitsVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(unitvm =>
                    {
                        // The abbreviation is looked up in repoUnits_. If there is no units
                        // repository or no match, the table is left unchanged. For example, "mm"
                        // finds the UnitDetail with that abbreviation, and the table is rebuilt
                        // only if its LengthUnit is a different object by ==.
                        var unit = repoUnits_?.Entities.Items.FirstOrDefault(x =>
                            StringExtensions.CompareLowerNoWhitespace(x.Abbreviation, unitvm));
                        if (unit != null)
                        {
                            if (SelectedVm is ThcEdgeDetectSettingTableVm vm)
                            {
                                if (vm.Model != null && vm.Model.LengthUnit == unit)
                                    return;
                                vm.AssignModel(new ThcEdgeDetectSettingTable(vm.Model?.Id ?? 0, vm.Model?.Revision ?? 0
                                    , vm.Model?.Name , unit ?? vm.Model?.LengthUnit, vm.Model?.Material, vm.Model?.ConsumableGroup
                                    , vm.Model?.EdgeDetectSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                #endregion
            });
        }

        #endregion
    }
}
