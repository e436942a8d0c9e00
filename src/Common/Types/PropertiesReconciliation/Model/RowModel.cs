using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace torneTec.Common.Types.PropertiesReconciliation.Model
{
    /// <summary>
    /// One property of the reconciliation grid: its cells, one per source, and its sub-rows.
    /// </summary>
    public class RowModel : INotifyPropertyChanged
    {
        private readonly string text;
        private RowModel parent;

        /// <summary>
        /// Initializes a new instance of the <see cref="RowModel"/> class.
        /// </summary>
        /// <param name="text">The name of the property.</param>
        /// <param name="cells">The cells, one per column of the grid.</param>
        /// <param name="subRows">The rows below this one.</param>
        public RowModel(string text, IEnumerable<CellModel> cells, params RowModel[] subRows)
        {
            this.text = text;
            Cells = cells.ToList();
            SubRows = subRows.ToList();
            foreach (RowModel subRow in SubRows)
            {
                subRow.parent = this;
            }
        }

        /// <summary>
        /// Occurs when SelectedValue changes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Gets the cells, one per column of the grid.
        /// </summary>
        public IList<CellModel> Cells { get; private set; }

        /// <summary>
        /// Gets the value of the selected cell, or null if no cell is selected.
        /// </summary>
        public object SelectedValue
        {
            get
            {
                CellModel cell = Cells.FirstOrDefault(c => c.Selected);
                return cell == null ? null : cell.Value;
            }
        }

        internal IList<RowModel> SubRows { get; private set; }

        /// <summary>
        /// Selects the cell of the column in this row and in every row below it, and clears their
        /// other cells. A row whose cell in that column is not selectable keeps its selection.
        /// </summary>
        /// <param name="column">The index of the column.</param>
        public void SelectCellInTree(int column)
        {
            if (Cells[column].Selectable && !Cells[column].Selected)
            {
                for (int i = 0; i < Cells.Count; i++)
                {
                    Cells[i].Selected = i == column;
                }

                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    handler(this, new PropertyChangedEventArgs("SelectedValue"));
                }
            }

            foreach (RowModel subRow in SubRows)
            {
                subRow.SelectCellInTree(column);
            }
        }

        /// <summary>
        /// Highlights or clears the cell of the column in this row and in every row below it.
        /// Only selectable cells are highlighted.
        /// </summary>
        /// <param name="column">The index of the column.</param>
        /// <param name="on">true to highlight, false to clear.</param>
        public void PreselectCellInTree(int column, bool on)
        {
            Cells[column].Preselected = on && Cells[column].Selectable;
            foreach (RowModel subRow in SubRows)
            {
                subRow.PreselectCellInTree(column, on);
            }
        }

        /// <summary>
        /// Returns the name of the property, indented by its depth in the tree.
        /// </summary>
        public override string ToString()
        {
            int depth = 0;
            for (RowModel row = parent; row != null; row = row.parent)
            {
                depth++;
            }

            return new string(' ', depth * 4) + text;
        }
    }
}
