using System;

namespace Solsarel.Core.Gui
{
    /// <summary>
    /// Marks a view-model property as a column of the entity grids: its header, the binding path
    /// of the cell, whether it is read-only, and for a selection column the property holding the
    /// choices.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class GridBindingAttribute : Attribute
    {
        public GridBindingAttribute(string header, string bindingPath, bool isReadOnly = false,
                                    GridBindingColumnType columnType = GridBindingColumnType.Default,
                                    string itemsSourcePath = null)
        {
            Header = header;
            BindingPath = bindingPath;
            IsReadOnly = isReadOnly;
            ColumnType = columnType;
            ItemsSourcePath = itemsSourcePath;
        }

        public string Header { get; }

        public string BindingPath { get; }

        public bool IsReadOnly { get; }

        public GridBindingColumnType ColumnType { get; }

        public string ItemsSourcePath { get; }
    }
}
