using System.Collections.Generic;
using System.Linq;

namespace torneTec.Common.Types.PropertiesReconciliation.Model
{
    /// <summary>
    /// The contents of the reconciliation grid: one column per source and the rows of properties.
    /// </summary>
    public class GridModel
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GridModel"/> class.
        /// </summary>
        /// <param name="columns">The names of the sources, one grid column each.</param>
        /// <param name="rows">The top rows; their sub-rows are shown below them.</param>
        /// <param name="showResultColumn">Whether a column shows the value picked in each row.</param>
        public GridModel(IEnumerable<string> columns, IEnumerable<RowModel> rows, bool showResultColumn)
        {
            Columns = columns.ToList();
            ShowResultColumn = showResultColumn;
            List<RowModel> shown = new List<RowModel>();
            foreach (RowModel row in rows)
            {
                AddInTree(shown, row);
            }

            RootNode = shown;
        }

        /// <summary>
        /// Gets the names of the sources, one grid column each.
        /// </summary>
        public IList<string> Columns { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a column shows the value picked in each row.
        /// </summary>
        public bool ShowResultColumn { get; private set; }

        /// <summary>
        /// Gets every row the grid shows, each row before its sub-rows.
        /// </summary>
        public IList<RowModel> RootNode { get; private set; }

        private static void AddInTree(List<RowModel> shown, RowModel row)
        {
            shown.Add(row);
            foreach (RowModel subRow in row.SubRows)
            {
                AddInTree(shown, subRow);
            }
        }
    }
}
