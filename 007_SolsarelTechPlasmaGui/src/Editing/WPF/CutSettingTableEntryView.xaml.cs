/*
 * Connects a cut-setting table entry view model to the WPF controls for its table name, material,
 * units, plasma process, shield gas, plasma gas and group assignment. InitializeComponent runs
 * first so that the named controls exist before anything binds to them. The nested entryTables
 * control is fed outside activation, while every other binding is created in WhenActivated and
 * torn down through the disposables when the view deactivates.
 */
#pragma warning disable CA1416 // Validate platform compatibility

using ReactiveUI;
using System;
using System.Reactive.Disposables;
using System.Windows.Controls;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

/// <summary>
/// Interaction logic for CutSettingTableEntryView.xaml
/// </summary>
public partial class CutSettingTableEntryView : CutSettingTableEntryViewBase {
  public CutSettingTableEntryView() {
    InitializeComponent();

    // Because this runs outside WhenActivated, entryTables gets the view model before activation
    // and again on every ViewModel swap, including null if the view model is cleared.
    this.WhenAnyValue(x => x.ViewModel)
      .Subscribe(vm => {
        entryTables.ViewModel = vm;
      });

    // Each binding here is disposed on deactivation and rebuilt on the next activation, so
    // bindings do not pile up across repeated activations.
    this.WhenActivated(disposables => {
      this
        .OneWayBind(ViewModel, vm => vm.AvailableGroupsVm,
          view => view.viewAvailableGroups.ViewModel)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.SelectedTableAssignedGroupsVm,
          view => view.viewAssignedGroups.ViewModel)
        .DisposeWith(disposables);
      // BindCommand sets the button's command, so the button's enabled state follows the command's
      // CanExecute as well as firing it on click.
      this
        .BindCommand(ViewModel, vm => vm.AddAssignedGroup,
          view => view.btnAddGroup)
        .DisposeWith(disposables);
      this
        .BindCommand(ViewModel, vm => vm.RemoveAssignedGroup,
          view => view.btnRemGroup)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.SelectedTableCutSettingsVm,
          view => view.entrySettings
          .ViewModel)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.TableNameTitle,
          view => view.hdrTableName.Text)
        .DisposeWith(disposables);
      // This is a two-way binding, so typing in the text box writes back to SelectedTableNameVm,
      // unlike the OneWayBind title headers.
      this
        .Bind(ViewModel, vm => vm.SelectedTableNameVm,
          view => view.txtTableName.Text)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.TableMaterialTitle,
          view => view.hdrTableMaterial.Text)
        .DisposeWith(disposables);
      // The material list takes its items from EditableVms and its selection from SelectedVm
      // (bound next), so a selected value only shows if it is one of those items.
      this
        .OneWayBind(ViewModel, vm => vm.AvailableMaterialsVm.EditableVms,
          view => view.cmbTableMaterial.ItemsSource)
        .DisposeWith(disposables);
      this
        .Bind(ViewModel, vm => vm.AvailableMaterialsVm.SelectedVm,
          view => view.cmbTableMaterial.SelectedItem)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.TableUnitsTitle,
          view => view.hdrTableUnits.Text)
        .DisposeWith(disposables);
      // Units differ from the other lists: the whole AvailableUnitsVm is the item source, and the
      // selection lives in the separate SelectedUnitsVm.
      this
        .OneWayBind(ViewModel, vm => vm.AvailableUnitsVm,
          view => view.cmbTableUnits.ItemsSource)
        .DisposeWith(disposables);
      this
        .Bind(ViewModel, vm => vm.SelectedUnitsVm,
          view => view.cmbTableUnits.SelectedItem)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.TablePlasmaProcessTitle,
          view => view.hdrTableProcess.Text)
      .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.AvailableProcessesVm.EditableVms,
          view => view.cmbTableProcess.ItemsSource)
        .DisposeWith(disposables);
      this
        .Bind(ViewModel, vm => vm.AvailableProcessesVm.SelectedVm,
          view => view.cmbTableProcess.SelectedItem)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.TableShieldGasTitle,
          view => view.hdrTableShieldGas.Text)
      .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.AvailableShieldGasesVm.EditableVms,
          view => view.cmbTableShieldGas.ItemsSource)
        .DisposeWith(disposables);
      this
        .Bind(ViewModel, vm => vm.AvailableShieldGasesVm.SelectedVm,
          view => view.cmbTableShieldGas.SelectedItem)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.TablePlasmaGasTitle,
          view => view.hdrTablePlasmaGas.Text)
      .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.AvailablePlasmaGasesVm.EditableVms,
          view => view.cmbTablePlasmaGas.ItemsSource)
        .DisposeWith(disposables);
      this
        .Bind(ViewModel, vm => vm.AvailablePlasmaGasesVm.SelectedVm,
          view => view.cmbTablePlasmaGas.SelectedItem)
        .DisposeWith(disposables);
      this
        .OneWayBind(ViewModel, vm => vm.SelectedTableDetailHeader,
          view => view.grpTableDetails.Header)
        .DisposeWith(disposables);
    });
  }
}
