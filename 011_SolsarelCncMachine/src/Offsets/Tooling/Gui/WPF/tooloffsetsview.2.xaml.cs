/*
 * Shows the tool offset table of a ToolOffsetsVm in a data grid whose columns are built in code on
 * first activation rather than declared in XAML. The constructor wires a NumericDataGridController
 * to the grid, with callbacks that lock and unlock the view model's keys. Each activation adds the
 * columns once, then binds the group header, the rows and the selected row. Column headers are
 * read from the view model at that first activation, so ViewModel should be set before the control
 * activates.
 */
using Solsarel.Core.Gui.Controls.WPF;
using ReactiveUI;
using System.Windows.Controls;
using Solsarel.Core.Gui.Controls;
using System.Reactive.Disposables;

namespace Solsarel.Cnc.Machine.Offsets.Tooling.Gui.WPF
{
    public class ToolOffsetsViewBase : ReactiveUserControl<ToolOffsetsVm>
    {
    }

    /// <summary>
    /// Interaction logic for ToolOffsetsView.xaml
    /// </summary>
    public partial class ToolOffsetsView : ToolOffsetsViewBase
    {
        /// <summary>
        /// Set by BuildGridBindings so that later activations, which rerun the WhenActivated block,
        /// do not add the columns a second time.
        /// </summary>
        private bool bindingsCreated_ = false;
        private readonly NumericDataGridController numericGrid_;

        public ToolOffsetsView()
        {
            InitializeComponent();

            numericGrid_ = new NumericDataGridController(gridToolOffsets,
                () => ViewModel?.LockKeys(),
                () => ViewModel?.UnlockKeys());

            this.WhenActivated(disposables =>
            {
                BuildGridBindings();

                this.OneWayBind(ViewModel, vm => vm.Title, view => view.grpToolOffsets.Header).DisposeWith(disposables);
                this.OneWayBind(ViewModel, vm => vm.EditableVms, view => view.gridToolOffsets.ItemsSource).DisposeWith(disposables);
                // The selection binding is two-way, so picking a row updates SelectedOffsetVm and
                // setting that property moves the grid's selection.
                this.Bind(ViewModel, vm => vm.SelectedOffsetVm, view => view.gridToolOffsets.SelectedValue).DisposeWith(disposables);
            });
        }

        private void BuildGridBindings()
        {
            if (bindingsCreated_)
                return;
            bindingsCreated_ = true;

            
            // Columns appear in the order they are added: index, pocket, X, Y, Length (bound to
            // Z), diameter and description.
            gridToolOffsets.Columns.Add(new DataGridTextColumn()
            {
                Header = ViewModel?.IndexTitle,
                Binding = new System.Windows.Data.Binding("IndexVm")
            });

            numericGrid_.AddColumn(ViewModel?.PocketTitle, "PocketVm", vm => vm.PocketVm);

            numericGrid_.AddColumn("X", "OffsetVm.PositionVm.XVm.UserInput", vm => vm.OffsetVm.PositionVm.XVm.UserInput);
            numericGrid_.AddColumn("Y", "OffsetVm.PositionVm.YVm.UserInput", vm => vm.OffsetVm.PositionVm.YVm.UserInput);
            numericGrid_.AddColumn("Length", "OffsetVm.PositionVm.ZVm.UserInput", vm => vm.OffsetVm.PositionVm.ZVm.UserInput);
            numericGrid_.AddColumn(ViewModel?.DiameterTitle, "DiameterVm", vm => vm.DiameterVm);

            gridToolOffsets.Columns.Add(new DataGridTextColumn()
            {
                Header = ViewModel?.DescriptionTitle,
                Binding = new System.Windows.Data.Binding("DescriptionVm")
            });

        }
    }
}
