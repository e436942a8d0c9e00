/*
 * A tree node that lives as a row in a grid. Its descendants sit in the rows directly below it, so
 * a subtree is a contiguous block of rows that are deeper than its root. Expanding and collapsing
 * only switch row visibility. The node's own Nodes collection keeps the logical child order that
 * Index, IsFirstSibling and IsLastSibling use. Checking a node updates the tree view's
 * checked-node list according to the tree's check mode, between a cancellable before notification
 * and an after notification. Removal goes through UnSite, which deletes the node's row block from
 * the grid.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Windows.Forms;

namespace torneTec.Common.Types.DataGridTreeView
{
    /// <summary>
    /// Parent is null for a top-level node; such nodes are held in the tree view's Nodes rather
    /// than in another node's collection.
    /// </summary>
    public class DataGridTreeViewNode : DataGridViewRow
    {
        private DataGridTreeView treeView;
        /// <summary>
        /// Children of this node, created with this node as their owner, so new children are
        /// inserted after this node's row block.
        /// </summary>
        private DataGridTreeViewNodeCollection nodes;
        private DataGridTreeViewNode parent;

        /// <summary>
        /// Kept apart from visibility: a hidden node can still be expanded, and it shows its
        /// children again when it is made visible.
        /// </summary>
        private bool expanded;
        private System.Drawing.Image image;
        private int imageIndex;
        private bool isChecked;
        /// <summary>
        /// While false, the Checked setter ignores every change.
        /// </summary>
        private bool showCheckBox = true;

        public DataGridTreeViewNode()
        {
            // Looks one stack frame up to find the type whose method called this constructor. Any
            // caller other than the grid, the node collection or a type from the core library gets
            // an exception, so application code has to create nodes through the collection's Add
            // or Insert.
            Type callerType = new StackFrame(1).GetMethod().ReflectedType;

            // Cloning a row creates it through reflection, from the core library.
            if (callerType != typeof(DataGridView) && callerType != typeof(DataGridTreeViewNodeCollection) && callerType.Assembly != typeof(Activator).Assembly)
                throw new Exception("WRONG CALLER");
        }

        /// <summary>
        /// Used by the node collection; a null parent makes this a top-level node. Each node starts
        /// with FreeSelection as the check rule for its children.
        /// </summary>
        internal DataGridTreeViewNode(DataGridTreeView treeView, DataGridTreeViewNode parent)
        {
            this.treeView = treeView;
            nodes = new DataGridTreeViewNodeCollection(treeView, this);
            this.parent = parent;
            this.CustomCheckMode = DataGridTreeViewNodeCustomCheckMode.FreeSelection;
        }

        public bool Checked
        {
            get { return isChecked; }
            // Does nothing when the value is unchanged or the check box is hidden. Otherwise the
            // tree view can cancel the change before anything is updated. Then the checked-node
            // list is adjusted for the tree's check mode, the flag is stored, the row is repainted
            // and the after-check notification is raised.
            set 
            {
                if (isChecked != value && showCheckBox)
                {
                    DataGridTreeViewCancelEventArgs e = new DataGridTreeViewCancelEventArgs(this);
                    treeView.OnBeforeCheck(e);
                    if (e.Cancel)
                        return;

                    switch (treeView.CheckMode)
                    {
                        case DataGridTreeViewCheckMode.FreeSelection:
                            if (value)
                                treeView.CheckedNodesInternal.Add(this);
                            else
                                treeView.CheckedNodesInternal.Remove(this);
                            break;

                        // In this mode the rule comes from the parent's CustomCheckMode, or from
                        // the tree's RootCustomCheckMode for a top-level node, so a node's
                        // CustomCheckMode decides how its children may be checked.
                        case DataGridTreeViewCheckMode.NodeCustomSelection:
                            DataGridTreeViewNodeCustomCheckMode customCheckMode = DataGridTreeViewNodeCustomCheckMode.FreeSelection;
                            if (parent == null)
                            {
                                customCheckMode = treeView.RootCustomCheckMode;
                            }
                            else
                            {
                                customCheckMode = parent.CustomCheckMode;
                            }
                            switch (customCheckMode)
                            {
                                case DataGridTreeViewNodeCustomCheckMode.FreeSelection:
                                    if (value)
                                        treeView.CheckedNodesInternal.Add(this);
                                    else
                                        treeView.CheckedNodesInternal.Remove(this);
                                    break;

                                case DataGridTreeViewNodeCustomCheckMode.NodeSingleSelection:
                                    // Checking a node clears every checked sibling by writing
                                    // their field directly, so those siblings raise no check
                                    // notifications of their own. Unchecking returns early and
                                    // leaves the node checked, so in this mode a checked node
                                    // stays checked through this setter until a sibling is chosen.
                                    if (!isChecked)
                                    {
                                        DataGridTreeViewNodeCollection collection = null;
                                        if (parent == null)
                                        {
                                            collection = treeView.Nodes;
                                        }
                                        else
                                        {
                                            collection = parent.Nodes;
                                        }
                                        foreach (DataGridTreeViewNode node in collection)
                                        {
                                            if (node.isChecked)
                                            {
                                                node.isChecked = false;
                                                treeView.CheckedNodesInternal.Remove(node);
                                                treeView.InvalidateRow(node.RowIndex);
                                            }
                                        }
                                        treeView.CheckedNodesInternal.Add(this);
                                    }
                                    else
                                    {
                                        return;
                                    }
                                    break;
                            }
                            break;

                        case DataGridTreeViewCheckMode.TreeSingleSelection:
                            // Same as sibling single selection, but over every checked node in the
                            // whole tree. Unchecking returns early here too, so the checked node
                            // can be replaced but not cleared through this setter.
                            if (!isChecked)
                            {
                                foreach (DataGridTreeViewNode node in treeView.CheckedNodes)
                                {
                                    node.isChecked = false;
                                    treeView.InvalidateRow(node.RowIndex);
                                }
                                treeView.CheckedNodesInternal.Clear();
                                treeView.CheckedNodesInternal.Add(this);
                            }
                            else
                            {
                                return;
                            }
                            break;

                        // Any other check mode stores the flag without touching the checked-node
                        // list.
                        default:
                            break;
                    }

                    isChecked = value;
                    if (showCheckBox && this.Visible && this.Displayed)
                        treeView.InvalidateRow(this.RowIndex);
                    
                    treeView.OnAfterCheck(new DataGridTreeViewNodeEventArgs(this));
                }
            }
        }

        /// <summary>
        /// Read by the Checked setter of this node's children when the tree uses
        /// NodeCustomSelection; it does not affect how this node itself is checked.
        /// </summary>
        [DefaultValue(typeof(DataGridTreeViewNodeCustomCheckMode), "FreeSelection")]
        public DataGridTreeViewNodeCustomCheckMode CustomCheckMode { get; set; }

        public DataGridTreeView DataGridTreeView
        {
            get { return treeView; }
        }

        public bool HasChildren
        {
            get { return nodes.Count > 0; }
        }

        /// <summary>
        /// Repaints on every assignment, even of the same image, but only while the row is shown on
        /// screen.
        /// </summary>
        public System.Drawing.Image Image
        {
            get { return image; }
            set 
            { 
                image = value;
                if (this.Visible && this.Displayed)
                    treeView.InvalidateRow(this.RowIndex);
            }
        }

        public int ImageIndex
        {
            get { return imageIndex; }
            set
            {
                if (imageIndex != value)
                {
                    imageIndex = value;
                    if (this.Visible && this.Displayed)
                        treeView.InvalidateRow(this.RowIndex);
                }
            }
        }

        public bool IsExpanded
        {
            get { return expanded; }
        }

        /// <summary>
        /// Index here is the position among siblings, not the grid row, so this is true for the
        /// first child of any parent.
        /// </summary>
        public bool IsFirstSibling
        {
            get { return Index == 0; }
        }

        /// <summary>
        /// Compares the sibling position with the size of the collection this node belongs to: the
        /// parent's children, or the tree's top-level nodes.
        /// </summary>
        public bool IsLastSibling
        {
            get
            {
                int count = 0;
                if (parent == null)
                {
                    count = treeView.Nodes.Count;
                }
                else
                {
                    count = parent.Nodes.Count;
                }
                return Index == count - 1;
            }
        }

        /// <summary>
        /// Counts ancestors by walking Parent links. A top-level node is 0, its child 1, and a
        /// grandchild 2 after two steps up.
        /// </summary>
        public int Level
        {
            get
            {
                int i = 0;
                DataGridTreeViewNode node = parent;
                while (node != null)
                {
                    node = node.Parent;
                    i++;
                }
                return i;
            }
        }

        public DataGridTreeViewNodeCollection Nodes
        {
            get { return nodes; }
        }

        public DataGridTreeViewNode Parent
        {
            get { return parent; }
        }

        /// <summary>
        /// Hiding the check box does not clear Checked; it only makes the Checked setter ignore
        /// later changes.
        /// </summary>
        public bool ShowCheckBox
        {
            get { return showCheckBox; }
            set 
            { 
                if (showCheckBox != value)
                {
                    showCheckBox = value;
                    if (this.Visible && this.Displayed)
                        treeView.InvalidateRow(this.RowIndex);
                }
            }
        }

        /// <summary>
        /// Keeps each descendant's expanded flag, so expanding this node again restores the deeper
        /// levels as they were.
        /// </summary>
        public void Collapse()
        {
            this.Collapse(true);
        }

        /// <summary>
        /// Hides every descendant row, not just direct children, because CurrentChildCount covers
        /// the whole row block below. With ignoreChildren false the descendants also lose their
        /// expanded flag, so a later Expand shows only direct children. If the before-collapse
        /// notification is cancelled, nothing changes.
        /// </summary>
        public void Collapse(bool ignoreChildren)
        {
            DataGridTreeViewCancelEventArgs e = new DataGridTreeViewCancelEventArgs(this);
            treeView.OnBeforeCollapse(e);
            if (e.Cancel)
                return;

            int cCount = this.CurrentChildCount;
            int rIndex = this.RowIndex;
            for (int i = 1; i <= cCount; i++)
            {
                DataGridTreeViewNode node = this.treeView.Rows[rIndex + i] as DataGridTreeViewNode;
                if (node != null)
                {
                    if (!ignoreChildren)
                        node.expanded = false;
                    node.Visible = false;
                }
            }

            this.expanded = false;
            treeView.InvalidateRow(rIndex);

            treeView.OnAfterCollapse(new DataGridTreeViewNodeEventArgs(this));
        }

        /// <summary>
        /// Raises the before and after expand notifications; the private overload used by
        /// ParentExpand and Visible does not.
        /// </summary>
        public void Expand()
        {
            this.Expand(true);
        }

        /// <summary>
        /// Expands the whole subtree but raises notifications only for this node.
        /// </summary>
        public void ExpandAll()
        {
            this.ExpandAll(true);
        }

        /// <summary>
        /// Counts the rows of this node's subtree by scanning down from the next row until a row at
        /// the same or a shallower level appears. Example: a level 1 node at row 3, followed by
        /// rows at levels 2, 3 and 1, gives 2. Rows that are not tree nodes are skipped without
        /// ending the scan. The count is only right while descendants stay contiguous below the
        /// node.
        /// </summary>
        internal int CurrentChildCount
        {
            get
            {
                int i = 0;
                int l = this.Level;
                for (int j = this.RowIndex + 1; j < this.DataGridView.RowCount; j++)
                {
                    DataGridTreeViewNode node = this.DataGridView.Rows[j] as DataGridTreeViewNode;
                    if (node != null)
                    {
                        if (node.Level <= l)
                        {
                            break;
                        }
                        else
                        {
                            i++;
                        }
                    }
                }
                return i;
            }
        }

        /// <summary>
        /// The grid row position, which differs from Index, the position among siblings.
        /// </summary>
        internal int RowIndex
        {
            get { return base.Index; }
        }

        /// <summary>
        /// Ancestors are expanded first so this node's row can be seen. Then only direct children
        /// are made visible; any child that was itself expanded shows its own children through the
        /// Visible override.
        /// </summary>
        private void Expand(bool fireEvent)
        {
            if (fireEvent)
            {
                DataGridTreeViewCancelEventArgs e = new DataGridTreeViewCancelEventArgs(this);
                treeView.OnBeforeExpand(e);
                if (e.Cancel)
                    return;
            }

            ParentExpand();

            this.expanded = true;
            foreach (DataGridTreeViewNode node in nodes)
                node.Visible = true;


            if (fireEvent)
                treeView.OnAfterExpand(new DataGridTreeViewNodeEventArgs(this));
        }

        private void ExpandAll(bool fireEvent)
        {
            if (fireEvent)
            {
                DataGridTreeViewCancelEventArgs e = new DataGridTreeViewCancelEventArgs(this);
                treeView.OnBeforeExpand(e);
                if (e.Cancel)
                    return;
            }

            ParentExpand();

            this.expanded = true;
            foreach (DataGridTreeViewNode node in nodes)
            {
                // The flag is set before the child is made visible, so the Visible override
                // expands it. The recursive call then covers children that were already visible,
                // where the override does nothing.
                node.expanded = true;
                node.Visible = true;
                node.ExpandAll(false);
            }

            if (fireEvent)
                treeView.OnAfterExpand(new DataGridTreeViewNodeEventArgs(this));
        }

        /// <summary>
        /// Collects ancestors nearest first and reverses them, so the outermost one is expanded
        /// first. Each is expanded without notifications, and ancestors that are already expanded
        /// are skipped.
        /// </summary>
        private void ParentExpand()
        {
            System.Collections.Generic.List<DataGridTreeViewNode> parents = new System.Collections.Generic.List<DataGridTreeViewNode>();
            DataGridTreeViewNode node = parent;
            while (node != null)
            {
                parents.Add(node);
                node = node.Parent;
            }
            parents.Reverse();
            foreach (DataGridTreeViewNode p in parents)
            {
                if (!p.IsExpanded)
                    p.Expand(false);
            }
        }

        /// <summary>
        /// Deletes this node's row and every descendant row from the grid, and drops checked ones
        /// from the tree's checked-node list. It does not take the node out of any Nodes
        /// collection; the collection's Clear, Remove and RemoveAt do that.
        /// </summary>
        internal void UnSite()
        {
            if (Nodes.Count > 0)
            {
                int l = this.Level;
                int rIndex = this.RowIndex + 1;
                DataGridTreeViewNode node = this.DataGridView.Rows[rIndex] as DataGridTreeViewNode;

                if (node != null)
                {
                    // Each removal shifts the next row into rIndex, so the loop keeps deleting at
                    // the same position until it reaches a row no deeper than this node, or the
                    // end of the grid. The first row is removed without a level check because the
                    // layout puts the first child directly below its parent.
                    do
                    {
                        if (node.Checked)
                            treeView.CheckedNodesInternal.Remove(node);

                        this.DataGridView.Rows.RemoveAt(rIndex);
                        if (rIndex >= this.DataGridView.RowCount)
                            break;

                        node = this.DataGridView.Rows[rIndex] as DataGridTreeViewNode;
                    } 
                    while (node.Level > l);
                }
                this.DataGridView.Rows.Remove(this);
            }
            else
            {
                this.DataGridView.Rows.RemoveAt(this.RowIndex);
            }

            // Runs after the row is gone; Checked only reads the stored flag.
            if (this.Checked)
                treeView.CheckedNodesInternal.Remove(this);
        }


        /// <summary>
        /// Hides the row's grid index with the position among siblings, found by a linear search in
        /// the parent's or the tree's collection.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int Index
        {
            get
            {
                if (parent == null)
                    return treeView.Nodes.IndexOf(this);
                else
                    return parent.Nodes.IndexOf(this);
            }
        }

        /// <summary>
        /// The base clone goes through the parameterless constructor. The copy shares the tree view
        /// and parent but gets its own empty child collection, so children are not cloned. It is
        /// not added to any Nodes collection.
        /// </summary>
        public override object Clone()
        {
            DataGridTreeViewNode node = (DataGridTreeViewNode)base.Clone();
            node.expanded = this.expanded;
            node.image = this.image;
            node.imageIndex = this.imageIndex;
            node.isChecked = this.isChecked;
            node.nodes = new DataGridTreeViewNodeCollection(this.treeView, node);
            node.parent = this.parent;
            node.showCheckBox = this.showCheckBox;
            node.treeView = this.treeView;
            return node;
        }

        /// <summary>
        /// Acts only on a real change, so setting the current value does not walk the subtree
        /// again.
        /// </summary>
        public override bool Visible
        {
            get { return base.Visible; }
            set
            {
                if (base.Visible != value)
                {
                    base.Visible = value;
                    // An expanded node shows its children with it and hides them with it.
                    if (this.IsExpanded)
                    {
                        // Expand(false) also shows ancestors and direct children without raising
                        // notifications.
                        if (value)
                            this.Expand(false);
                        else
                            foreach (DataGridTreeViewNode node in nodes)
                                node.Visible = false;
                    }
                }
            }
        }
    }
}
