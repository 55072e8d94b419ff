/*
 * Edits cut setting tables. For the selected table it exposes pickers for material, plasma
 * process, plasma gas, shield gas and length unit, along with the table's assigned consumable
 * groups and its cut settings. When the top-level Model changes, the dependency repositories it
 * reports through GetDependsOn are passed to the picker view models, and unit abbreviations are
 * collected for the unit list. When a table is selected, every picker and the name are set to that
 * table's values. A later picker or name change builds a new CutSettingTable with only that field
 * replaced and assigns it back to the selected table's view model. All data subscriptions exist
 * only while the view model is activated, and they observe on the dispatcher.
 */
using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Unique;
using System;
using System.Collections.ObjectModel;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Linq;
using System.Collections.Generic;
using DynamicData.Binding;
using ReactiveUI;
using Solsarel.Core.Units;

namespace Solsarel.Tech.Plasma.Gui.Editing
{
    /// <summary>
    /// Model, SelectedVm and EditableVms are not declared here and come from the base entry view
    /// model. This class adds the detail panel for the CutSettingTable that is currently selected.
    /// </summary>
    public class CutSettingTableEntryVm : UniqueEntityEntryVm<CutSettingTable>
    {
        /// <summary>
        /// Subscription to the selected table's cut-settings change set. It is disposed and
        /// replaced on every selection, so only one table's settings can trigger
        /// NotifyEntitiesChanged.
        /// </summary>
        private IDisposable? selectedVmSub_;
        /// <summary>
        /// Set to true just before subscribing, because DynamicData's Connect emits the current
        /// contents at once. That first emission is skipped so that merely selecting a table does
        /// not report the model as changed.
        /// </summary>
        private bool firstLoad_;
        /// <summary>
        /// Unit abbreviations collected from the UnitDetail repository in the model's dependencies.
        /// The list is empty when no such repository is present.
        /// </summary>
        private ReadOnlyCollection<string>? availableUnitsVm_;
        /// <summary>
        /// Kept so that the abbreviation string in SelectedUnitsVm can be mapped back to a
        /// UnitDetail. It is null when the current model has no unit repository.
        /// </summary>
        private IUniqueEntityRepository<UnitDetail>? repoUnits_;
        private string? selectedUnitsVm_;
        private string? selectedTableNameVm_;
        /// <summary>
        /// Id of the last table synchronized into the panel, or -1 before any selection. When
        /// SelectedVm becomes null, the entry with this Id is looked up in EditableVms and selected
        /// again.
        /// </summary>
        private int oldSelectedTableId_ = -1;

        public ReadOnlyCollection<string>? AvailableUnitsVm
        {
            get => availableUnitsVm_;
            private set => this.RaiseAndSetIfChanged(ref availableUnitsVm_, value);
        }
        /// <summary>
        /// Holds an abbreviation string from AvailableUnitsVm, not a UnitDetail. The
        /// SelectedUnitsVm subscription resolves the string through repoUnits_.
        /// </summary>
        public string? SelectedUnitsVm
        {
            get => selectedUnitsVm_;
            set => this.RaiseAndSetIfChanged(ref selectedUnitsVm_, value);
        }

        /// <summary>
        /// The picker sources are filled from the model's dependencies. The plasma-gas and
        /// shield-gas pickers receive the same Gas repository but keep separate selections.
        /// </summary>
        public UniqueEntityRepositoryVm<Material> AvailableMaterialsVm { get; }
        public UniqueEntityRepositoryVm<PlasmaProcess> AvailableProcessesVm { get; }
        public UniqueEntityRepositoryVm<Gas> AvailablePlasmaGasesVm { get; }
        public UniqueEntityRepositoryVm<Gas> AvailableShieldGasesVm { get; }

        /// <summary>
        /// The available groups are the source for AddAssignedGroup. The assigned groups view model
        /// wraps the selected table's own ConsumableGroups repository. Both lists are read-only and
        /// change only through the two commands.
        /// </summary>
        public UniqueEntityRepositoryVm<ConsumableGroup> AvailableGroupsVm { get; }
        public UniqueEntityRepositoryVm<ConsumableGroup> SelectedTableAssignedGroupsVm { get; }
        public UniqueEntityEntryVm<CutSetting> SelectedTableCutSettingsVm { get; }

        public string TableNameTitle => Translator.Translate("Table Name");
        /// <summary>
        /// The header is derived from the name, so a change notification is raised for it as well.
        /// </summary>
        public string? SelectedTableNameVm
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
                // A null, empty or whitespace-only name counts as no table. For example, the name
                // "A" produces the translated "Table Details: " followed by "A".
                if (!string.IsNullOrWhiteSpace(selectedTableNameVm_)) { return Translator.Translate("Table Details: ") + selectedTableNameVm_; }
                return Translator.Translate("No table selected");
            }
        }
        public string TableMaterialTitle => Translator.Translate("Material");
        public string TablePlasmaProcessTitle => Translator.Translate("Plasma Process");
        public string TablePlasmaGasTitle => Translator.Translate("Plasma Gas");
        public string TableShieldGasTitle => Translator.Translate("Shield Gas");
        public string TableUnitsTitle => Translator.Translate("Units");

        public ReactiveCommand<Unit, Unit> AddAssignedGroup { get; }
        public ReactiveCommand<Unit, Unit> RemoveAssignedGroup { get; }

        /// <summary>
        /// Builds the child view models and commands. All wiring to data waits until activation.
        /// </summary>
        public CutSettingTableEntryVm(PlasmaTechEditingVmCommonServices vmScope) : base(vmScope)
        {
            Title = Translator.Translate("Process Tables");

            AvailableGroupsVm = new UniqueEntityRepositoryVm<ConsumableGroup>(vmScope)
            {
                Title = Translator.Translate("Available Consumable Groups"),
                IsReadOnly = true,
            };
            AvailableMaterialsVm = new UniqueEntityRepositoryVm<Material>(vmScope);
            AvailableProcessesVm = new UniqueEntityRepositoryVm<PlasmaProcess>(vmScope);
            AvailablePlasmaGasesVm = new UniqueEntityRepositoryVm<Gas>(vmScope);
            AvailableShieldGasesVm = new UniqueEntityRepositoryVm<Gas>(vmScope);
            SelectedTableAssignedGroupsVm = new UniqueEntityRepositoryVm<ConsumableGroup>(vmScope)
            {
                Title = Translator.Translate("Assigned Consumable Groups"),
                IsReadOnly = true,
            };
            SelectedTableCutSettingsVm = new UniqueEntityEntryVm<CutSetting>(vmScope)
            {
                Title = Translator.Translate("Settings"),
            };

            // Copies each selected available group into the selected table's group repository with
            // AddOrUpdate. Selected items that are not ConsumableGroupVm are skipped.
            AddAssignedGroup = ReactiveCommand.Create(() =>
            {
                if (AvailableGroupsVm.Model == null || AvailableGroupsVm.SelectedVms == null) { return; }
                foreach (var m in AvailableGroupsVm.SelectedVms)
                {
                    if (m is ConsumableGroupVm g)
                    {
                        SelectedTableAssignedGroupsVm.Model!.AddOrUpdate(g.Model);
                    }
                }
                // The group repository is changed in place and the table object is not replaced,
                // so the parent model is notified explicitly. The can-execute stream after this
                // line is re-evaluated when the available selection changes or when the
                // assigned-groups model is swapped by a new table selection. The true/false values
                // only act as triggers. The command is enabled when at least one available group
                // is selected and a table's group repository is present.
                Model?.NotifyEntitiesChanged();
            }, this.WhenPropertyChanged(x => x.AvailableGroupsVm.SelectedVms)
                .Select(x => true)
                .Merge(this.WhenAnyValue(x => x.SelectedTableAssignedGroupsVm.Model).Select(x => false))
                .Select(_ => (AvailableGroupsVm?.SelectedVms != null) && (AvailableGroupsVm.SelectedVms.Count > 0) && (SelectedTableAssignedGroupsVm?.Model != null))
                .ObserveOn(SchedulerProvider.Dispatcher));

            // Removes each selected assigned group from the table's repository and then notifies
            // the parent model. Its can-execute is re-evaluated only when the assigned-groups
            // selection changes.
            RemoveAssignedGroup = ReactiveCommand.Create(() =>
            {
                if (SelectedTableAssignedGroupsVm.Model == null || SelectedTableAssignedGroupsVm.SelectedVms == null) { return; }
                foreach (var m in SelectedTableAssignedGroupsVm.SelectedVms)
                {
                    if (m is ConsumableGroupVm g)
                    {
                        SelectedTableAssignedGroupsVm.Model.Remove(g.Model);
                    }
                }
                Model?.NotifyEntitiesChanged();
            }, this.WhenPropertyChanged(x => x.SelectedTableAssignedGroupsVm.SelectedVms)
                .Select(_ => (SelectedTableAssignedGroupsVm.SelectedVms != null) && (SelectedTableAssignedGroupsVm.SelectedVms.Count > 0) && (SelectedTableAssignedGroupsVm?.Model != null))
                .ObserveOn(SchedulerProvider.Dispatcher));

            // Every subscription below is added to the activation disposables, so it ends when the
            // view deactivates.
            this.WhenActivated(disposables =>
            {
                // Each time the top-level model is replaced, the lookup and selection repositories
                // are rebuilt from that model's dependencies.
                this.WhenAnyValue(x => x.Model)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(model =>
                    {
                        IUniqueEntityRepository<ConsumableGroup>? groupsR = null;
                        IUniqueEntityRepository<Material>? matR = null;
                        IUniqueEntityRepository<PlasmaProcess>? procR = null;
                        IUniqueEntityRepository<Gas>? gasR = null;
                        List<string> vals = new();
                        var found = false;
                        if (model != null)
                        {
                            // Each dependency is found by type, and the first match is used. A
                            // type that is missing leaves its variable null, and that null is
                            // passed to AssignModel below.
                            if (model.GetDependsOn().FirstOrDefault(x => typeof(IUniqueEntityRepository<ConsumableGroup>).IsAssignableFrom(x.GetType())) is IUniqueEntityRepository<ConsumableGroup> groups)
                            {
                                groupsR = groups;
                            }
                            if (model.GetDependsOn().FirstOrDefault(x => typeof(IUniqueEntityRepository<Material>).IsAssignableFrom(x.GetType())) is IUniqueEntityRepository<Material> materials)
                            {
                                matR = materials;
                            }
                            if (model.GetDependsOn().FirstOrDefault(x => typeof(IUniqueEntityRepository<PlasmaProcess>).IsAssignableFrom(x.GetType())) is IUniqueEntityRepository<PlasmaProcess> processes)
                            {
                                procR = processes;
                            }
                            if (model.GetDependsOn().FirstOrDefault(x => typeof(IUniqueEntityRepository<Gas>).IsAssignableFrom(x.GetType())) is IUniqueEntityRepository<Gas> gases)
                            {
                                gasR = gases;
                            }
                            // The abbreviation list is a snapshot taken when the model is
                            // assigned. Units added to the repository later appear only when Model
                            // changes again.
                            if (model.GetDependsOn().FirstOrDefault(x => typeof(IUniqueEntityRepository<UnitDetail>).IsAssignableFrom(x.GetType())) is IUniqueEntityRepository<UnitDetail> units)
                            {
                                repoUnits_ = units;
                                foreach(var u in units.Entities.Items)
                                {
                                    vals.Add(u.Abbreviation);
                                }
                                found = true;
                            }
                        }

                        AvailableMaterialsVm.AssignModel(matR);
                        AvailableProcessesVm.AssignModel(procR);
                        // Both gas pickers are given the same repository.
                        AvailableShieldGasesVm.AssignModel(gasR);
                        AvailablePlasmaGasesVm.AssignModel(gasR);
                        AvailableGroupsVm.AssignModel(groupsR);
                        // Clears the repository kept from an earlier model, so units are never
                        // resolved against a model that is no longer current.
                        if(!found)
                        {
                            repoUnits_ = null;
                        }
                        // Assigned on every model change, even when the list is empty, so the unit
                        // choices always match the current model.
                        AvailableUnitsVm = vals.AsReadOnly();
                    })
                    .DisposeWith(disposables);

                // Copies the newly selected table's values into the detail panel and hooks up
                // change tracking for its cut settings.
                this.WhenAnyValue(x => x.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(vm =>
                    {
                        if (vm == null)
                        {
                            // A null selection with no earlier table leaves the panel as it is.
                            // Otherwise the previous table is selected again by Id, and that
                            // selection re-enters this handler.
                            if (oldSelectedTableId_< 0) { return; }
                            // The cast assumes every editable entry wraps a CutSettingTable.
                            SelectedVm = EditableVms.FirstOrDefault(x => ((CutSettingTable)x.ModelObject).Id == oldSelectedTableId_);
                            return;
                        }

                        // These defaults are used when the selection is not a CutSettingTableVm or
                        // has no model. They clear the groups, settings, name and pickers, and the
                        // Id becomes -1.
                        IUniqueEntityRepository<ConsumableGroup>? groups = null;
                        IUniqueEntityRepository<CutSetting>? settings = null;
                        Material? material = null;
                        PlasmaProcess? process = null;
                        Gas? plasmaGas = null;
                        Gas? shieldGas = null;
                        string? name = null;
                        int id = -1;
                        UnitDetail? units = null;
                        if (vm is CutSettingTableVm m)
                        {
                            id = m.Model?.Id ?? -1;
                            name = m.Model?.Name;
                            groups = m.Model?.ConsumableGroups;
                            settings = m.Model?.CutSettings;
                            material = m.Model?.Material;
                            process = m.Model?.PlasmaProcess;
                            plasmaGas = m.Model?.PlasmaGas;
                            shieldGas = m.Model?.ShieldGas;
                            units = m.Model?.LengthUnit;
                        }


                        SelectedTableAssignedGroupsVm.AssignModel(groups);
                        SelectedTableCutSettingsVm.AssignModel(settings);
                        SelectedTableNameVm = name;
                        // Setting a picker's selection fires that picker's subscription below.
                        // That handler returns early because the picked value already equals the
                        // table's field, so synchronizing never rebuilds the table. If no entry's
                        // model equals the table's value, the picker is left with no selection.
                        AvailableMaterialsVm.SelectedVm = material != null ? AvailableMaterialsVm.EditableVms.FirstOrDefault(x => x.ModelObject is Material y && y == material)! : null;
                        AvailableProcessesVm.SelectedVm = process != null ? AvailableProcessesVm.EditableVms.FirstOrDefault(x => x.ModelObject is PlasmaProcess y && y == process)! : null;
                        AvailablePlasmaGasesVm.SelectedVm = plasmaGas != null ? AvailablePlasmaGasesVm.EditableVms.FirstOrDefault(x => x.ModelObject is Gas y && y == plasmaGas)! : null;
                        AvailableShieldGasesVm.SelectedVm = shieldGas != null ? AvailableShieldGasesVm.EditableVms.FirstOrDefault(x => x.ModelObject is Gas y && y == shieldGas)! : null;
                        // The unit is matched by abbreviation using CompareLowerNoWhitespace. The
                        // result is null when units is null or no abbreviation matches.
                        SelectedUnitsVm = units != null ? AvailableUnitsVm?.FirstOrDefault(x => x.CompareLowerNoWhitespace(units.Abbreviation))! : null;

                        // The Id is recorded after synchronizing, so a later null selection can
                        // restore this table.
                        oldSelectedTableId_ = id;

                        // The previous table's settings subscription is disposed before a new one
                        // is made, so an old table's edits no longer notify the model.
                        if (selectedVmSub_ != null)
                        {
                            selectedVmSub_.Dispose();
                            selectedVmSub_ = null;
                        }
                        // The handler dereferences Model, so it subscribes only when both the
                        // settings repository and the parent model exist.
                        if ((SelectedTableCutSettingsVm.Model != null) && (Model != null))
                        {
                            firstLoad_ = true;
                            selectedVmSub_ = SelectedTableCutSettingsVm.Model!.Entities.Connect()
                            .Subscribe(_ =>
                            {
                                // Trace: selecting a table triggers the initial emission while
                                // firstLoad_ is true, so nothing is notified and the flag becomes
                                // false. A later add, edit or remove of a cut setting emits again
                                // and calls NotifyEntitiesChanged.
                                if (!firstLoad_)
                                {
                                    Model!.NotifyEntitiesChanged();
                                }
                                firstLoad_ = false;
                            });
                        }
                    })
                    .DisposeWith(disposables);

                // Name edits are throttled by 250 ms. Typing "Abc" quickly therefore produces one
                // rebuild after the pause instead of three.
                this.WhenAnyValue(x => x.SelectedTableNameVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Throttle(TimeSpan.FromMilliseconds(250))
                    .Subscribe(name =>
                    {
                        if (SelectedVm is CutSettingTableVm vm)
                        {
                            // Skips the rebuild when the name is unchanged. This also stops the
                            // echo when selection sync sets SelectedTableNameVm.
                            if ((vm.Model != null) && (vm.Model.Name == name)) { return; }
                            // A CutSettingTable is replaced, not mutated. The new instance keeps
                            // the Id, the Revision and every other field, and only the name
                            // changes. A null name keeps the old one. Id and Revision default to 0
                            // when the view model has no model.
                            vm.AssignModel(new CutSettingTable(
                                vm.Model?.Id ?? 0,
                                vm.Model?.Revision ?? 0,
                                name ?? vm.Model?.Name,
                                vm.Model?.LengthUnit,
                                vm.Model?.Material,
                                vm.Model?.PlasmaGas,
                                vm.Model?.ShieldGas,
                                vm.Model?.PlasmaProcess,
                                vm.Model?.ConsumableGroups,
                                vm.Model?.CutSettings));
                        }
                    })
                    .DisposeWith(disposables);

                // Only a MaterialVm selection has any effect. Clearing the picker to null leaves
                // the table's material unchanged.
                this.WhenAnyValue(x => x.AvailableMaterialsVm.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(ptvm =>
                    {
                        if (ptvm is MaterialVm m)
                        {
                            if (SelectedVm is CutSettingTableVm vm)
                            {
                                // The equality check is what stops selection sync from rebuilding
                                // the table.
                                if ((vm.Model != null) && (vm.Model.Material == m.Model)) { return; }
                                vm.AssignModel(new CutSettingTable(
                                    vm.Model?.Id ?? 0,
                                    vm.Model?.Revision ?? 0,
                                    vm.Model?.Name,
                                    vm.Model?.LengthUnit,
                                    m?.Model ?? vm.Model?.Material, 
                                    vm.Model?.PlasmaGas,
                                    vm.Model?.ShieldGas,
                                    vm.Model?.PlasmaProcess,
                                    vm.Model?.ConsumableGroups,
                                    vm.Model?.CutSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                // Same pattern as the material picker: a PlasmaProcessVm selection replaces only
                // the PlasmaProcess field.
                this.WhenAnyValue(x => x.AvailableProcessesVm.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(ptvm =>
                    {
                        if (ptvm is PlasmaProcessVm m)
                        {
                            if (SelectedVm is CutSettingTableVm vm)
                            {
                                if ((vm.Model != null) && (vm.Model.PlasmaProcess == m.Model)) { return; }
                                vm.AssignModel(new CutSettingTable(
                                    vm.Model?.Id ?? 0,
                                    vm.Model?.Revision ?? 0,
                                    vm.Model?.Name,
                                    vm.Model?.LengthUnit,
                                    vm.Model?.Material, 
                                    vm.Model?.PlasmaGas,
                                    vm.Model?.ShieldGas,
                                    m?.Model ?? vm.Model?.PlasmaProcess,
                                    vm.Model?.ConsumableGroups,
                                    vm.Model?.CutSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                // A GasVm selection in the plasma-gas picker replaces only PlasmaGas. The shield
                // gas is untouched even though both pickers share a repository.
                this.WhenAnyValue(x => x.AvailablePlasmaGasesVm.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(ptvm =>
                    {
                        if (ptvm is GasVm m)
                        {
                            if (SelectedVm is CutSettingTableVm vm)
                            {
                                if ((vm.Model != null) && (vm.Model.PlasmaGas == m.Model)) { return; }
                                vm.AssignModel(new CutSettingTable(
                                    vm.Model?.Id ?? 0,
                                    vm.Model?.Revision ?? 0,
                                    vm.Model?.Name,
                                    vm.Model?.LengthUnit,
                                    vm.Model?.Material, 
                                    m?.Model ?? vm.Model?.PlasmaGas,
                                    vm.Model?.ShieldGas,
                                    vm.Model?.PlasmaProcess,
                                    vm.Model?.ConsumableGroups,
                                    vm.Model?.CutSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                // A GasVm selection in the shield-gas picker replaces only ShieldGas.
                this.WhenAnyValue(x => x.AvailableShieldGasesVm.SelectedVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(ptvm =>
                    {
                        if (ptvm is GasVm m)
                        {
                            if (SelectedVm is CutSettingTableVm vm)
                            {
                                if ((vm.Model != null) && (vm.Model.ShieldGas == m.Model)) { return; }
                                vm.AssignModel(new CutSettingTable(
                                    vm.Model?.Id ?? 0,
                                    vm.Model?.Revision ?? 0,
                                    vm.Model?.Name,
                                    vm.Model?.LengthUnit,
                                    vm.Model?.Material, 
                                    vm.Model?.PlasmaGas,
                                    m?.Model ?? vm.Model?.ShieldGas,
                                    vm.Model?.PlasmaProcess,
                                    vm.Model?.ConsumableGroups,
                                    vm.Model?.CutSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);

                // The abbreviation is resolved back to a UnitDetail through repoUnits_. Nothing
                // changes when there is no unit repository, the selection is null, or no
                // abbreviation matches.
                this.WhenAnyValue(x => x.SelectedUnitsVm)
                    .ObserveOn(SchedulerProvider.Dispatcher)
                    .Subscribe(unitvm =>
                    {
                        var unit = repoUnits_?.Entities.Items.FirstOrDefault(x => x.Abbreviation.CompareLowerNoWhitespace(unitvm));
                        if (unit != null)
                        {
                            if (SelectedVm is CutSettingTableVm vm)
                            {
                                // The table is rebuilt only when the resolved unit differs from
                                // the table's current LengthUnit.
                                if ((vm.Model != null) && (vm.Model.LengthUnit == unit)) { return; }
                                vm.AssignModel(new CutSettingTable(
                                    vm.Model?.Id ?? 0,
                                    vm.Model?.Revision ?? 0,
                                    vm.Model?.Name,
                                    unit ?? vm.Model?.LengthUnit,
                                    vm.Model?.Material, 
                                    vm.Model?.PlasmaGas,
                                    vm.Model?.ShieldGas,
                                    vm.Model?.PlasmaProcess,
                                    vm.Model?.ConsumableGroups,
                                    vm.Model?.CutSettings));
                            }
                        }
                    })
                    .DisposeWith(disposables);
            });
        }
    }
}
