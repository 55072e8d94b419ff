using Solsarel.Core;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Controls.WPF;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Controls;
using System.Windows.Data;
using ReactiveUI;

namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

public class UniqueEntityEntryViewBase : ReactiveUserControl<IUniqueEntityEntryVm>
{
}

/// <summary>
/// A simple view for one repository of editable VMs, shown in a grid whose columns are built
/// from the GridBinding attributes of the VM type.  Includes a caption and New/Copy/Paste/Delete buttons.
/// </summary>
public partial class UniqueEntityEntryView : UniqueEntityEntryViewBase
{
    public UniqueEntityEntryView()
    {
        InitializeComponent();
        numericGrid_ = new NumericDataGridController(gridEntities);

        this.WhenActivated(disposables =>
        {
            // Runs on every activation but builds columns only once, the first time a view model
            // is present; a later view model of another row type keeps the first set of columns.
            BuildGridBindings(gridEntities, ViewModel);

            this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpEntry.Header)
                .DisposeWith(disposables);
            this.Bind(ViewModel, vm => vm.SelectedVm, view => view.gridEntities.SelectedItem)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.EditableVms, view => view.gridEntities.ItemsSource)
                .DisposeWith(disposables);
            this.OneWayBind(ViewModel, vm => vm.IsReadOnly, view => view.gridEntities.IsReadOnly)
                .DisposeWith(disposables);

            this.BindCommand(ViewModel, vm => vm.AddNew, view => view.btnNew)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.DeleteSelected, view => view.btnDelete)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.CopySelected, view => view.btnCopy)
                .DisposeWith(disposables);
            this.BindCommand(ViewModel, vm => vm.Paste, view => view.btnPaste)
                .DisposeWith(disposables);

            // Manually wire selection change events from the grid to the ViewModel, 
            // since it is a multi selection grid.
            Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                    h => gridEntities.SelectionChanged += h,
                    h => gridEntities.SelectionChanged -= h)
                .Select(_ => gridEntities.SelectedItems)
                .Do(list => { if (ViewModel != null) ViewModel.SelectedVms = list; })
                .Subscribe()
                .DisposeWith(disposables);
        });
    }

    private void BuildGridBindings(DataGrid grid, IUniqueEntityRepositoryVm vm)
    {
        // Guards against adding duplicate columns when the view is activated again.
        if (columnsGenerated_ || vm == null) return;

        // Inspect the property attributes of the VM type, to build column bindings.
        var properties = vm.GetVmType().GetProperties();
        foreach (var prop in properties)
        {
            // Each column has an attribute.
            var att = prop.GetCustomAttributes(false).FirstOrDefault(x => x is GridBindingAttribute)
                as GridBindingAttribute;
            if (att != null)
            {
                var binding = new Binding(att.BindingPath);

                // Boolean and Selection column types are chosen by the attribute; all other
                // properties are chosen by their property type.
                if (att.ColumnType == GridBindingColumnType.Boolean)
                {
                    // Add a boolean column based on a boolean property.
                    grid.Columns.Add(new DataGridCheckBoxColumn()
                    {
                        Header = vm.TranslateHeader(att.Header),
                        Binding = binding,
                        IsReadOnly = att.IsReadOnly,
                    });
                }
                else if (att.ColumnType == GridBindingColumnType.Selection)
                {
                    // Add a combobox column based on a strongly-typed selection vm.
                    grid.Columns.Add(new DataGridComboBoxColumn()
                    {
                        Header = vm.TranslateHeader(att.Header),
                        SelectedItemBinding = binding,
                        IsReadOnly = att.IsReadOnly,
                        ItemsSource = vm.GetType().GetProperty(att.ItemsSourcePath)
                            .GetValue(vm) as IEnumerable,
                        DisplayMemberPath = "Name",
                    });
                }
                else if (typeof(INumericTextBox).IsAssignableFrom(prop.PropertyType))
                {
                    // Add a Numeric column with special parsing and value storage logic.
                    numericGrid_.AddColumn(
                        vm.TranslateHeader(att.Header), prop.Name,
                        row => prop.GetValue(row) as INumericTextBox,
                        att.IsReadOnly);
                }
                else
                {
                    // Add a simple Text column.
                    grid.Columns.Add(new DataGridTextColumn()
                    {
                        Header = vm.TranslateHeader(att.Header),
                        Binding = binding,
                        IsReadOnly = att.IsReadOnly,
                    });
                }
            }
        }
        // Set even when no property carries the attribute, so an empty grid is never rebuilt.
        columnsGenerated_ = true;
    }

    private readonly NumericDataGridController numericGrid_;
    private bool columnsGenerated_ = false;
}
