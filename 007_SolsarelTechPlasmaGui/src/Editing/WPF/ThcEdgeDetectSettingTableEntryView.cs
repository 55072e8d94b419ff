/*
 * Builds the WPF view for one edge-detect settings table entry and ties it to its view model
 * through ReactiveUI. The constructor loads the XAML, passes each new view model to the nested
 * entryTables control, and on each activation binds the header titles one way and the name,
 * material, units and consumable group fields both ways. The activation bindings are collected in
 * that activation's disposable set and are released when the view deactivates.
 */
using ReactiveUI;
using System;
using System.Linq.Expressions;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF
{
    /// <summary>
    /// Interaction logic for ThcEdgeDetectSettingTableEntryView.xaml
    /// </summary>
    public partial class ThcEdgeDetectSettingTableEntryView : ThcEdgeDetectSettingTableEntryViewBase
    {
        public ThcEdgeDetectSettingTableEntryView()
        {
            InitializeComponent();

            // This subscription sits outside WhenActivated, so the nested table control gets the
            // view model even while this view is inactive, and the subscription is not disposed on
            // deactivation.
            this.WhenAnyValue(x => x.ViewModel)
                .Subscribe(vm =>
                {
                    this.entryTables.ViewModel = vm;
                });

            this.WhenActivated(disposables =>
           {
               this.OneWayBind(ViewModel, vm => vm.SelectedTableEdgeSettingsVm, view => view.entrySettings.ViewModel)
                    .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.TableNameTitle, view => view.hdrTableName.Text)
                    .DisposeWith(disposables);

               // Bind keeps the text box and SelectedTableNameVm in sync in both directions, so
               // edits to the name are written back to the view model.
               this.Bind(ViewModel, vm => vm.SelectedTableNameVm, view => view.txtTableName.Text)
                   .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.TableMaterialTitle, view => view.hdrTableMaterial.Text)
                    .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.AvailableMaterialsVm.EditableVms, view => view.cmbTableMaterial.ItemsSource)
                    .DisposeWith(disposables);

               // Choosing a combo box item writes it back into the materials list's SelectedVm;
               // units and consumable groups below follow the same pattern.
               this.Bind(ViewModel, vm => vm.AvailableMaterialsVm.SelectedVm, view => view.cmbTableMaterial.SelectedItem)
                    .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.TableUnitsTitle, view => view.hdrTableUnits.Text)
                    .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.AvailableUnitsVm, view => view.cmbTableUnits.ItemsSource)
                    .DisposeWith(disposables);

               this.Bind(ViewModel, vm => vm.SelectedUnitsVm, view => view.cmbTableUnits.SelectedItem)
                    .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.TableConsumableGroupTitle, view => view.hdrTableConsumableGroup.Text)
                    .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.AvailableGroupsVm.EditableVms, view => view.cmbTableConsumableGroup.ItemsSource)
                    .DisposeWith(disposables);

               this.Bind(ViewModel, vm => vm.AvailableGroupsVm.SelectedVm, view => view.cmbTableConsumableGroup.SelectedItem)
                    .DisposeWith(disposables);

               this.OneWayBind(ViewModel, vm => vm.SelectedTableDetailHeader, view => view.grpTableDetails.Header)
               .DisposeWith(disposables);
           });
        }

    }

    /// <summary>
    /// A non-generic subclass of the generic ReactiveUserControl, giving XAML a concrete type it
    /// can name as a view's base class.
    /// </summary>
    public class CutSettingTableEntryViewBase : ReactiveUserControl<CutSettingTableEntryVm>
    {

    }

}
