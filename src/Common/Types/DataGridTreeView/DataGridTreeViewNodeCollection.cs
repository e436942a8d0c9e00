/*
 * Keeps the ordered child list of one node, or of the tree itself when the owner is null, and
 * keeps the grid rows in step with that list. New nodes are inserted so that each subtree stays a
 * contiguous block of rows after its root, and they are hidden while the owner is collapsed.
 * Removal goes through the node's UnSite, which deletes the node's whole row block.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;

namespace torneTec.Common.Types.DataGridTreeView
{
    public class DataGridTreeViewNodeCollection : IEnumerable<DataGridTreeViewNode>
    {
        private List<DataGridTreeViewNode> nodes;
        private DataGridTreeView treeView;
        private DataGridTreeViewNode owner;

        public DataGridTreeViewNodeCollection(DataGridTreeView treeView, DataGridTreeViewNode owner)
        {
            this.treeView = treeView;
            this.owner = owner;
            nodes = new List<DataGridTreeViewNode>();
        }

        public DataGridTreeViewNode this[int index]
        {
            get { return nodes[index]; } 
        }

        /// <summary>
        /// Places the new row after the last sibling and all of that sibling's descendants.
        /// Example: a last sibling at row 5 with 2 descendant rows puts the new node at row 8. A
        /// first child goes right after the owner's row block, and a first top-level node is
        /// appended. Passing more values than the grid has columns returns a node that is in
        /// neither the grid nor this list.
        /// </summary>
        public DataGridTreeViewNode Add(params object[] values)
        {
            DataGridTreeViewNode node = new DataGridTreeViewNode(treeView, owner);

            if (values.Length > treeView.ColumnCount)
                return node;
            
            node.CreateCells(treeView, values);

            if (Count > 0)
            {
                DataGridTreeViewNode lastNode = nodes[Count - 1];
                int index = lastNode.RowIndex + lastNode.CurrentChildCount + 1;
                treeView.Rows.Insert(index, node);
                if (owner != null && !owner.IsExpanded)
                    node.Visible = false;
            }
            else
            {
                if (owner == null)
                {
                    treeView.Rows.Add(node);
                }
                else
                {
                    int index = owner.RowIndex + owner.CurrentChildCount + 1;
                    treeView.Rows.Insert(index, node);
                    if (!owner.IsExpanded)
                        node.Visible = false;
                }
            }

            nodes.Add(node);

            return node;
        }

        /// <summary>
        /// Each UnSite removes a child's whole row block. The list is emptied only after the loop,
        /// so the enumeration is not disturbed.
        /// </summary>
        public void Clear()
        {
            foreach (DataGridTreeViewNode node in nodes)
            {
                node.UnSite();
            }
            nodes.Clear();
        }

        public bool Contains(DataGridTreeViewNode item)
        {
            return nodes.Contains(item);
        }

        public void CopyTo(DataGridTreeViewNode[] array, int arrayIndex)
        {
            nodes.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return nodes.Count; }
        }

        public int IndexOf(DataGridTreeViewNode item)
        {
            return nodes.IndexOf(item);
        }

        /// <summary>
        /// Takes over the grid row of the node currently at index, pushing that node and its row
        /// block down.
        /// </summary>
        public DataGridTreeViewNode Insert(int index, params object[] values)
        {
            DataGridTreeViewNode node = new DataGridTreeViewNode(treeView, owner);

            if (values.Length > treeView.ColumnCount)
                return node;

            node.CreateCells(treeView, values);

            // An index of Count appends, as Add does.
            if (Count > 0 && index < Count)
            {
                DataGridTreeViewNode nodeAtIndex = nodes[index];
                treeView.Rows.Insert(nodeAtIndex.RowIndex, node);
                if (owner != null && !owner.IsExpanded)
                    node.Visible = false;
            }
            else
            {
                if (owner == null)
                {
                    treeView.Rows.Add(node);
                }
                else
                {
                    int i = owner.RowIndex + owner.CurrentChildCount + 1;
                    treeView.Rows.Insert(i, node);
                    if (!owner.IsExpanded)
                        node.Visible = false;
                }
            }

            nodes.Insert(index, node);
            return node;
        }

        /// <summary>
        /// Returns false, and leaves the grid alone, when the node is not in this list.
        /// </summary>
        public bool Remove(DataGridTreeViewNode item)
        {
            if (nodes.Remove(item))
            {
                item.UnSite();
                return true;
            }
            return false;
        }


        /// <summary>
        /// The node is looked up while it is still in the list, then unsited before the list entry
        /// goes.
        /// </summary>
        public void RemoveAt(int index)
        {
            this[index].UnSite();
            nodes.RemoveAt(index);
        }

        public IEnumerator<DataGridTreeViewNode> GetEnumerator()
        {
            return nodes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
