using System.ComponentModel;
namespace torneTec.Common.Types.DataGridTreeView
{
    /// <summary>
    /// This EventArgs contains for example the node to be checked, collapsed, expanded.
    /// Use the "Cancel" property for cancelling the check, collapse or expand action.
    /// </summary>
    public class DataGridTreeViewCancelEventArgs : CancelEventArgs
    {
        /// <summary>
        /// The node the pending check, collapse or expand applies to; fixed once the arguments are
        /// built.
        /// </summary>
        private DataGridTreeViewNode node;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridTreeViewCancelEventArgs"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        public DataGridTreeViewCancelEventArgs(DataGridTreeViewNode node)
            : this(node, false)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridTreeViewCancelEventArgs"/> class.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <param name="cancel">if set to <c>true</c> [cancel].</param>
        public DataGridTreeViewCancelEventArgs(DataGridTreeViewNode node, bool cancel)
            : base(cancel)
        {
            this.node = node;
        }

        /// <summary>
        /// Gets the node.
        /// </summary>
        public DataGridTreeViewNode Node
        {
            get
            {
                return node;
            }
        }
    }
}
