using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Data;

namespace Solsarel.Core.Gui.Controls.WPF
{
    /// <summary>
    /// Adds numeric columns to a DataGrid. A cell shows the DisplayValue of its row's numeric box
    /// (an <see cref="INumericTextBox"/>). Committing an edited cell hands the typed text to the
    /// box and commits it there; text the box refuses keeps the cell in editing. Cancelling the
    /// edit reverts the box. While any cell of the grid is edited, the keys are acquired (e.g.
    /// machine jogging by keyboard is locked) and released when the edit ends.
    /// </summary>
    public class NumericDataGridController
    {
        private readonly DataGrid grid_;
        private readonly Action acquireKeysAction_;
        private readonly Action releaseKeysAction_;
        private readonly Dictionary<DataGridColumn, Func<object, INumericTextBox>> numericColumns_ = new();
        private bool keysAcquired_;

        public NumericDataGridController(DataGrid grid, Action acquireKeysAction = null, Action releaseKeysAction = null)
        {
            grid_ = grid ?? throw new ArgumentNullException(nameof(grid));
            acquireKeysAction_ = acquireKeysAction;
            releaseKeysAction_ = releaseKeysAction;

            grid_.BeginningEdit += Grid_BeginningEdit;
            grid_.CellEditEnding += Grid_CellEditEnding;
        }

        /// <summary>
        /// Adds a column for the numeric box at bindingPath of each row; numericTextBox returns
        /// that box for a row.
        /// </summary>
        public void AddColumn(string header, string bindingPath, Func<dynamic, INumericTextBox> numericTextBox, bool isReadOnly = false)
        {
            if (numericTextBox == null) { throw new ArgumentNullException(nameof(numericTextBox)); }
            Add(header, bindingPath, row => numericTextBox(row), isReadOnly);
        }

        public void AddColumn<TRow>(string header, string bindingPath, Func<TRow, INumericTextBox> numericTextBox, bool isReadOnly = false)
        {
            if (numericTextBox == null) { throw new ArgumentNullException(nameof(numericTextBox)); }
            Add(header, bindingPath, row => row is TRow typedRow ? numericTextBox(typedRow) : null, isReadOnly);
        }

        private void Add(string header, string bindingPath, Func<object, INumericTextBox> numericTextBox, bool isReadOnly)
        {
            // One way: the typed text reaches the box only through the commit below.
            var column = new DataGridTextColumn
            {
                Header = header,
                Binding = new Binding(bindingPath + "." + nameof(INumericTextBox.DisplayValue)) { Mode = BindingMode.OneWay },
                IsReadOnly = isReadOnly,
            };
            numericColumns_[column] = numericTextBox;
            grid_.Columns.Add(column);
        }

        private void Grid_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            if (keysAcquired_) { return; }
            keysAcquired_ = true;
            acquireKeysAction_?.Invoke();
        }

        private void Grid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (numericColumns_.TryGetValue(e.Column, out var numericTextBoxOf)
                && numericTextBoxOf(e.Row.Item) is INumericTextBox numericTextBox)
            {
                if (e.EditAction == DataGridEditAction.Commit)
                {
                    numericTextBox.DisplayValue = (e.EditingElement as TextBox)?.Text;
                    if (!numericTextBox.TryCommit())
                    {
                        e.Cancel = true;
                        return;
                    }
                }
                else
                {
                    numericTextBox.CancelEdit();
                }
            }

            ReleaseKeys();
        }

        private void ReleaseKeys()
        {
            if (!keysAcquired_) { return; }
            keysAcquired_ = false;
            releaseKeysAction_?.Invoke();
        }
    }
}
