using System.Security.Permissions;
using System.Windows.Forms;

namespace torneTec.Common.Types.DataGridTreeView
{

    /// <summary>
    /// This column containes DataGridTreeViewCells.
    /// </summary>
    public class DataGridTreeViewColumn : DataGridViewTextBoxColumn
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridTreeViewColumn"/> class.
        /// </summary>
        public DataGridTreeViewColumn()
            : base()
        {
            // Every cell in this column is a tree cell, so the rows draw as a tree.
            this.CellTemplate = new DataGridTreeViewCell();
            // Read-only, because the cell acts on clicks and keys and does not edit its text.
            this.ReadOnly = true;
        }

        /// <summary>
        /// Gets or sets the template to use as the basis for all cells in this column
        /// </summary>
        /// <value>The cell template.</value>
        public override DataGridViewCell CellTemplate
        {
            get
            {
                return base.CellTemplate;
            }
            set
            {
                // Ensure that the cell used for the template is a DataGridTreeViewCell.
                if ((value != null) &&
                    !typeof(DataGridTreeViewCell).IsAssignableFrom(value.GetType()))
                {
                    return;
                }
                base.CellTemplate = value;
            }
        }
    }
}
