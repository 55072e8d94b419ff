/*
 * Shows a repository's entities in a data grid whose columns are generated at runtime from the
 * view model's entity type. Each property that carries a GridBindingAttribute becomes a column:
 * numeric ones go through NumericDataGridController and the rest become text columns. On
 * activation the columns are built once, and the grid's items, selection, read-only state and
 * group header are bound to the view model. Every selection change pushes the grid's selected
 * items into SelectedVms.
 */
namespace Solsarel.Tech.Plasma.Gui.Editing.WPF;

using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows.Controls;
using Solsarel;
using Solsarel.Core.Gui;
using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;

/// <summary>
/// Interaction logic for UniqueEntityRepositoryView.xaml
/// </summary>
public partial class UniqueEntityRepositoryView
: UniqueEntityRepositoryViewBase
{
    /// <summary>
    /// Set after the first column build so that later activations do not add duplicate columns.
    /// </summary>
    private bool columnsGenerated_ = false;

    private readonly NumericDataGridController numericGrid_;


    public UniqueEntityRepositoryView()
    {
        this.InitializeComponent();
        // Created after InitializeComponent, because gridEntities exists only once the XAML is
        // loaded.
        this.numericGrid_ = new NumericDataGridController(this.gridEntities);

        this.WhenActivated(
            disposables => 
            {
                // Runs on every activation but builds columns only once; if ViewModel is still
                // null here, nothing is built and a later activation tries again.
                this.BuildGridBindings(this.gridEntities, this.ViewModel );

                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.Title,
                        view => view.grpRepoList.Header)
                    .DisposeWith( disposables );
                this.Bind(
                        this.ViewModel,
                        vm => vm.SelectedVm,
                        view => view.gridEntities.SelectedItem)
                    .DisposeWith( disposables );
                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.EditableVms,
                        view => view.gridEntities.ItemsSource)
                    .DisposeWith( disposables );
                this.OneWayBind(
                        this.ViewModel,
                        vm => vm.IsReadOnly,
                        view => view.gridEntities.IsReadOnly)
                    .DisposeWith( disposables );
                // On each SelectionChanged, hands the grid's own SelectedItems collection to the
                // view model, so SelectedVms covers the multi-row selection that the single
                // SelectedItem binding above cannot.
                Observable.FromEventPattern<SelectionChangedEventHandler, SelectionChangedEventArgs>(
                            h => this.gridEntities.SelectionChanged += h,
                            h => this.gridEntities.SelectionChanged -= h)
                        .Select( _ => this.gridEntities.SelectedItems )
                        .Do(list => 
                        {
                            if ( this.ViewModel != null )
                            {
                                this.ViewModel.SelectedVms = list;
                            }
                        })
                        .Subscribe()
                        .DisposeWith( disposables );
            });
    }


    private void BuildGridBindings( DataGrid grid, IUniqueEntityRepositoryVm? vm )
    {
        if ( ( this.columnsGenerated_ == true ) ||
             ( vm == null ) )
        {
            return;
        }

        PropertyInfo[] propertyInfos = vm.GetVmType().GetProperties();
        foreach( PropertyInfo propertyInfo in propertyInfos )
        {
            // Only the first GridBindingAttribute on a property is used; properties without one
            // get no column.
            GridBindingAttribute? attribute = propertyInfo.GetCustomAttributes( false )
                    .FirstOrDefault( x => x is GridBindingAttribute ) as GridBindingAttribute;
            if ( attribute == null )
            {
                continue;
            }

            // A property whose type implements INumericTextBox goes to the numeric controller with
            // a getter that reads that property from each row, instead of a path binding; both
            // branches translate the header through the view model.
            if ( typeof(INumericTextBox).IsAssignableFrom( propertyInfo.PropertyType ) == true )
            {
                this.numericGrid_.AddColumn(
                            vm.TranslateHeader( attribute.Header ),
                            propertyInfo.Name,
                            ( object row ) => propertyInfo.GetValue( row, null ) as INumericTextBox,
                            attribute.IsReadOnly );
                continue;
            }

            grid.Columns.Add( 
                new DataGridTextColumn
                {
                    Header = vm.TranslateHeader( attribute.Header ),
                    Binding = new System.Windows.Data.Binding( attribute.BindingPath ),
                    IsReadOnly = attribute.IsReadOnly,
                });
        }

        // Set even when no property carried the attribute, so the type is never scanned twice.
        this.columnsGenerated_ = true;
    }
}
