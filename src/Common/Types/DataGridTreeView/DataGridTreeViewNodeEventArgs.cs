/*
 * Carries the node that a tree view notification, such as after check, collapse or expand, is
 * about.
 */
using System;

namespace torneTec.Common.Types.DataGridTreeView
{
    public class DataGridTreeViewNodeEventArgs : EventArgs
    {
        private DataGridTreeViewNode node;
    
        public DataGridTreeViewNodeEventArgs(DataGridTreeViewNode node)
        {
            this.node = node;
        }

        public DataGridTreeViewNode Node
        {
            get { return node; }
        }
    }
}
