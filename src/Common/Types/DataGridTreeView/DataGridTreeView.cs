using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.VisualStyles;
using System.Diagnostics.CodeAnalysis;

namespace torneTec.Common.Types.DataGridTreeView
{
    /// <summary>
    /// The datagridtreeview class represents a datagridview with treeview functionality for hierarchical data display.
    /// </summary>
    public class DataGridTreeView : DataGridView
    {
        /// <summary>
        /// The root collection is created with this grid as owner and no parent node, so nodes
        /// added to it are top-level rows.
        /// </summary>
        private DataGridTreeViewNodeCollection nodes;
        /// <summary>
        /// Kept in check order; CheckedNode returns the first entry, so the order here decides
        /// which node counts as the single checked one.
        /// </summary>
        private List<DataGridTreeViewNode> checkedNodes;
        private bool checkBoxes;
        private bool showLines;
        private Color lineColor;
        private DataGridTreeViewCheckMode checkMode;
        private DataGridTreeViewNodeCustomCheckMode rootCheckMode;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridTreeView"/> class.
        /// </summary>
        public DataGridTreeView()
            : base()
        {
            nodes = new DataGridTreeViewNodeCollection(this, null);
            checkedNodes = new List<DataGridTreeViewNode>();
            showLines = true;
            lineColor = SystemColors.ControlDark;
            // The base setters are used because the new properties below ignore writes; writing
            // through them here would leave the base grid's defaults in place.
            base.AllowUserToAddRows = false;
            base.AllowUserToDeleteRows = false;
            base.AllowUserToResizeRows = false;
            base.CellBorderStyle = DataGridViewCellBorderStyle.None;
            // Rows are the nodes themselves, so virtual mode, which asks the program for cell
            // values instead of keeping rows, is kept off.
            base.VirtualMode = false;
        }

        /// <summary>
        /// Event is triggered when a node has been checked
        /// </summary>
        public event EventHandler<DataGridTreeViewNodeEventArgs> AfterCheck;

        /// <summary>
        /// Event is triggered when a node has been collapsed
        /// </summary>
        public event EventHandler<DataGridTreeViewNodeEventArgs> AfterCollapse;

        /// <summary>
        /// Event is triggered when a node has been expanded
        /// </summary>
        public event EventHandler<DataGridTreeViewNodeEventArgs> AfterExpand;

        /// <summary>
        /// Event is triggered when a node is about to be checked
        /// </summary>
        public event EventHandler<DataGridTreeViewCancelEventArgs> BeforeCheck;

        /// <summary>
        /// Event is triggered when a node is about to be collapsed
        /// </summary>
        public event EventHandler<DataGridTreeViewCancelEventArgs> BeforeCollapse;

        /// <summary>
        /// Event is triggered when a node is about to be expanded
        /// </summary>
        public event EventHandler<DataGridTreeViewCancelEventArgs> BeforeExpand;

        /// <summary>
        /// Gets or sets a value indicating whether an additional column with checkbox input elements is displayed on the left of the treeview
        /// </summary>
        [DefaultValue(false)]
        public bool CheckBoxes
        {
            get
            {
                return checkBoxes;
            }
            set
            {
                // Only repaints on a real change, so setting the same value repeatedly costs no
                // redraw.
                if (checkBoxes != value)
                {
                    checkBoxes = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating which checkbox mode is currently active
        /// </summary>
        public DataGridTreeViewCheckMode CheckMode
        {
            get
            {
                return checkMode;
            }
            set
            {
                checkMode = value;
            }
        }

        /// <summary>
        /// Gets the first checked node
        /// </summary>
        public DataGridTreeViewNode CheckedNode
        {
            get
            {
                // Returns null when nothing is checked rather than throwing on an empty list.
                if (checkedNodes.Count > 0)
                {
                    return checkedNodes[0];
                }
                return null;
            }
        }

        /// <summary>
        /// Gets all nodes that are checked (only applies in multiple checkmode).
        /// </summary>
        public DataGridTreeViewNode[] CheckedNodes
        {
            get
            {
                // Returns a copy, so callers can keep or change the array without altering the
                // internal list.
                return checkedNodes.ToArray();
            }
        }

        /// <summary>
        /// Gets the currently selected item
        /// </summary>
        public DataGridTreeViewNode CurrentNode
        {
            get
            {
                // Null when there is no current row or the current row is not a tree node.
                return this.CurrentRow as DataGridTreeViewNode;
            }
        }

        /// <summary>
        /// Gets or sets an <see cref="ImageList"/> containing images for the treeview items
        /// </summary>
        public ImageList ImageList
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the line color for the node connection lines
        /// </summary>
        [DefaultValue(typeof(Color), "ControlDark")]
        public Color LineColor
        {
            get
            {
                return lineColor;
            }
            set
            {
                if (lineColor != value)
                {
                    lineColor = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets the root nodes of this treeview
        /// </summary>
        public DataGridTreeViewNodeCollection Nodes
        {
            get
            {
                return nodes;
            }
        }

        /// <summary>
        /// Gets or sets the checkbox custom checkmode of this treeview
        /// </summary>
        public DataGridTreeViewNodeCustomCheckMode RootCustomCheckMode
        {
            get
            {
                return rootCheckMode;
            }
            set
            {
                rootCheckMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether node connection lines are shown
        /// </summary>
        [DefaultValue(true)]
        public bool ShowLines
        {
            get
            {
                return showLines;
            }
            set
            {
                if (showLines != value)
                {
                    showLines = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Collapses all nodes of this tree view.
        /// </summary>
        public void CollapseAll()
        {
            // Only root nodes are visited; passing false is left to Collapse to decide whether the
            // children are handled too.
            foreach (DataGridTreeViewNode node in nodes)
            {
                node.Collapse(false);
            }
        }

        /// <summary>
        /// Expands all nodes of this treeview
        /// </summary>
        public void ExpandAll()
        {
            // Each root expands its own subtree, so this reaches every level without walking the
            // tree here.
            foreach (DataGridTreeViewNode node in nodes)
            {
                node.ExpandAll();
            }
        }

        /// <summary>
        /// Gets the treeview node associated with the row at the specified index.
        /// </summary>
        /// <param name="index">The zero-based index of the node to retrieve.</param>
        /// <returns>The <see cref="DataGridTreeViewNode"/> that represents the specified row.</returns>
        public DataGridTreeViewNode GetNodeForRow(int index)
        {
            // Throws for an index outside the row range; returns null when the row at that index
            // is not a tree node.
            return Rows[index] as DataGridTreeViewNode;
        }

        /// <summary>
        /// Gives the node classes direct access to the live list so they can add and remove entries
        /// without copying.
        /// </summary>
        internal List<DataGridTreeViewNode> CheckedNodesInternal
        {
            get
            {
                return this.checkedNodes;
            }
        }

        /// <summary>
        /// Called after a node has been checked by the user
        /// </summary>
        protected internal void OnAfterCheck(DataGridTreeViewNodeEventArgs e)
        {
            // Raising is skipped when there are no subscribers, so calling this with no handlers
            // attached is harmless.
            if (AfterCheck != null)
            {
                AfterCheck(this, e);
            }
        }

        /// <summary>
        /// Called after a node has been collapsed by the user
        /// </summary>
        protected internal void OnAfterCollapse(DataGridTreeViewNodeEventArgs e)
        {
            if (AfterCollapse != null)
            {
                AfterCollapse(this, e);
            }
        }

        /// <summary>
        /// Called after a node has been expanded by the user
        /// </summary>
        protected internal void OnAfterExpand(DataGridTreeViewNodeEventArgs e)
        {
            if (AfterExpand != null)
            {
                AfterExpand(this, e);
            }
        }

        /// <summary>
        /// Called before a node is going to be checked by the user
        /// </summary>
        protected internal void OnBeforeCheck(DataGridTreeViewCancelEventArgs e)
        {
            // Handlers may set Cancel on the arguments; the caller reads it after this returns to
            // decide whether to go on.
            if (BeforeCheck != null)
            {
                BeforeCheck(this, e);
            }
        }

        /// <summary>
        /// Called before a node is going to be collapsed by the user
        /// </summary>
        protected internal void OnBeforeCollapse(DataGridTreeViewCancelEventArgs e)
        {
            if (BeforeCollapse != null)
            {
                BeforeCollapse(this, e);
            }
        }

        /// <summary>
        /// Called before a node is going to be expanded by the user
        /// </summary>
        protected internal void OnBeforeExpand(DataGridTreeViewCancelEventArgs e)
        {
            if (BeforeExpand != null)
            {
                BeforeExpand(this, e);
            }
        }

        #region Hidden base class members

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new bool AllowUserToAddRows
        {
            // Always reads false and drops writes, so designer or code settings cannot switch row
            // adding back on.
            get { return false; }
            set { }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new bool AllowUserToDeleteRows
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new bool AllowUserToResizeRows
        {
            get { return false; }
            set { }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new DataGridViewRow CurrentRow
        {
            get { return base.CurrentRow; }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new object DataSource
        {
            // Data binding is shut off: reads give null and writes are ignored, because rows come
            // only from the node tree.
            get { return null; }
            set { }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new object DataMember
        {
            get { return null; }
            set { }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new DataGridViewRowCollection Rows
        {
            // Shadowed only to hide it from the designer; it still returns the base rows, which
            // hold the nodes.
            get { return base.Rows; }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new bool VirtualMode
        {
            // Reads false and drops writes, matching the constructor, which turns virtual mode off
            // on the base grid.
            get { return false; }
            set { }
        }

        /// <summary>
        /// This property is irrelevant for the DataGridTreeView control because this property is not used.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never)]
        public new DataGridViewRow RowTemplate
        {
            get
            {
                return base.RowTemplate;
            }
            set
            {
                base.RowTemplate = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the treeview's cells are borderless, single-bordered, or have raised borders.
        /// </summary>
        /// <returns>A <see cref="T:System.Windows.Forms.DataGridViewCellBorderStyle"/> that determines the style of the cell borders in the treeview. The default is <see cref="F:System.Windows.Forms.DataGridViewCellBorderStyle.None"/>.</returns>
        /// <exception cref="T:System.ComponentModel.InvalidEnumArgumentException">The property value is not a valid <see cref="T:System.Windows.Forms.DataGridViewCellBorderStyle"/> value.</exception>
        [DefaultValue(typeof(DataGridViewCellBorderStyle), "None")]
        public new DataGridViewCellBorderStyle CellBorderStyle
        {
            get
            {
                return base.CellBorderStyle;
            }
            set
            {
                base.CellBorderStyle = value;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.DataGridView.AllowUserToAddRowsChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnAllowUserToAddRowsChanged(EventArgs e)
        {
            // This reads the base property, since the shadowing one always reads false.
            if (base.AllowUserToAddRows)
            {
                // The base change event is not raised, because base.OnAllowUserToAddRowsChanged is
                // never called.
                base.AllowUserToAddRows = false;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.DataGridView.AllowUserToDeleteRowsChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnAllowUserToDeleteRowsChanged(EventArgs e)
        {
            if (base.AllowUserToDeleteRows)
            {
                base.AllowUserToDeleteRows = false;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Windows.Forms.DataGridView.AllowUserToResizeRowsChanged"/> event.
        /// </summary>
        /// <param name="e">An <see cref="T:System.EventArgs"/> that contains the event data.</param>
        protected override void OnAllowUserToResizeRowsChanged(EventArgs e)
        {
            if (base.AllowUserToResizeRows)
            {
                base.AllowUserToResizeRows = false;
            }
        }
        #endregion
    }
}
