using System;
using System.Drawing;
using System.Windows.Forms;
using torneTec.Common.Types.Visualization.TreeView;

namespace torneTec.Common.Types.TreeView
{
    /// <summary>An item of a <see cref="TreeView"/>: one row drawn by the item itself, with an expander glyph at its left
    ///     when it has children.</summary>
    public abstract class TreeViewItem
    {
        #region Fields
        private bool focused;
        private Rectangle internalBounds;
        private Rectangle internalBoundsWithChild;
        private Rectangle internalBoundsWithGlyph;
        private bool isExpanded;
        private bool isSelected;
        private int minimumWidth;
        private string name;
        private Point scrollPosition;
        private TreeViewItemUIAProvider uiaProvider;
        private bool visible = true;
        #endregion
        #region Constructors

        /// <summary>Creates a new item without children.</summary>
        protected TreeViewItem()
        {
            this.Items = new TreeViewItemCollection(null, this);
        }
        #endregion

        #region Properties

        /// <summary>Gets the item's area in client coordinates of the tree, without the expander glyph.</summary>
        public Rectangle Bounds
        {
            get
            {
                return this.ToClient(this.internalBounds);
            }
        }

        /// <summary>Gets the area of the item and its visible descendants in client coordinates of the tree.</summary>
        public Rectangle BoundsWithChild
        {
            get
            {
                return this.ToClient(this.internalBoundsWithChild);
            }
        }

        /// <summary>Gets the item's area in client coordinates of the tree, with the expander glyph.</summary>
        public Rectangle BoundsWithGlyph
        {
            get
            {
                return this.ToClient(this.internalBoundsWithGlyph);
            }
        }

        /// <summary>Gets or sets a value indicating whether the item has the focus within its tree.</summary>
        /// <remarks>Setting it to <c>true</c> makes the item the tree's <see cref="TreeView.FocusedItem"/>.</remarks>
        public bool Focused
        {
            get
            {
                return this.focused;
            }
            set
            {
                if (value != this.focused)
                {
                    this.focused = value;
                    if (value && this.OwningTree != null)
                    {
                        this.OwningTree.FocusedItem = this;
                    }

                    this.OnSelectionStateChanged(new SelectionStateChangedEventArgs(this.isSelected, this.focused));
                }
            }
        }

        /// <summary>Gets the number of levels the item lies below the root items, 0 for a root item.</summary>
        public int IndentLevel
        {
            get
            {
                return this.Parent == null ? 0 : this.Parent.IndentLevel + 1;
            }
        }

        /// <summary>Gets a value indicating whether the item's children are shown.</summary>
        public bool IsExpanded
        {
            get
            {
                return this.isExpanded;
            }
        }

        /// <summary>Gets a value indicating whether the item is selected.</summary>
        public bool IsSelected
        {
            get
            {
                return this.isSelected;
            }
        }

        /// <summary>Gets a value indicating whether every ancestor of the item is expanded.</summary>
        public bool IsVisibleByExpandState
        {
            get
            {
                return this.Parent == null || (this.Parent.IsExpanded && this.Parent.IsVisibleByExpandState);
            }
        }

        /// <summary>Gets the child items.</summary>
        public TreeViewItemCollection Items { get; private set; }

        /// <summary>Gets or sets the width of the item's content in pixels.</summary>
        public int MinimumWidth
        {
            get
            {
                return this.minimumWidth;
            }
            protected set
            {
                if (value != this.minimumWidth)
                {
                    this.minimumWidth = value;
                    this.UpdateTree();
                }
            }
        }

        /// <summary>Gets or sets the name UI Automation shows for the item. It defaults to <see cref="object.ToString"/>.</summary>
        public string Name
        {
            get
            {
                return this.name ?? this.ToString();
            }
            set
            {
                this.name = value;
            }
        }

        /// <summary>Gets the item below in the whole tree: the first child, else the next sibling of the item or of its
        ///     nearest ancestor that has one, whether expanded or not.</summary>
        public TreeViewItem NextItem
        {
            get
            {
                if (this.Items.Count != 0)
                {
                    return this.Items[0];
                }

                for (TreeViewItem item = this; item != null; item = item.Parent)
                {
                    if (item.NextSibling != null)
                    {
                        return item.NextSibling;
                    }
                }

                return null;
            }
        }

        /// <summary>Gets the next item in the same collection, or <c>null</c>.</summary>
        public TreeViewItem NextSibling
        {
            get
            {
                return this.GetSibling(1);
            }
        }

        /// <summary>Gets the item shown in the row below, or <c>null</c>.</summary>
        public TreeViewItem NextVisibleItem
        {
            get
            {
                if (this.IsExpanded)
                {
                    foreach (TreeViewItem child in this.Items)
                    {
                        if (child.Visible)
                        {
                            return child;
                        }
                    }
                }

                for (TreeViewItem item = this; item != null; item = item.Parent)
                {
                    for (TreeViewItem sibling = item.NextSibling; sibling != null; sibling = sibling.NextSibling)
                    {
                        if (sibling.Visible)
                        {
                            return sibling;
                        }
                    }
                }

                return null;
            }
        }

        /// <summary>Gets the tree the item belongs to, or <c>null</c>.</summary>
        public TreeView OwningTree
        {
            get
            {
                return this.OwningCollection != null ? this.OwningCollection.Tree : null;
            }
        }

        /// <summary>Gets the item whose child this item is, or <c>null</c> for a root item.</summary>
        public TreeViewItem Parent
        {
            get
            {
                return this.OwningCollection != null ? this.OwningCollection.Owner : null;
            }
        }

        /// <summary>Gets the previous item in the same collection, or <c>null</c>.</summary>
        public TreeViewItem PrevSibling
        {
            get
            {
                return this.GetSibling(-1);
            }
        }

        /// <summary>Gets the item shown in the row above, or <c>null</c>.</summary>
        public TreeViewItem PrevVisibleItem
        {
            get
            {
                for (TreeViewItem sibling = this.PrevSibling; sibling != null; sibling = sibling.PrevSibling)
                {
                    if (sibling.Visible)
                    {
                        return sibling.LastVisibleItem;
                    }
                }

                return this.Parent;
            }
        }

        /// <summary>Gets or sets the tooltip text shown while the mouse is over the item.</summary>
        public string ToolTipText { get; set; }

        /// <summary>Gets or sets a value indicating whether the item and its children are shown.</summary>
        public bool Visible
        {
            get
            {
                return this.visible;
            }
            set
            {
                if (value != this.visible)
                {
                    this.visible = value;
                    this.UpdateTree();
                }
            }
        }

        /// <summary>Gets the item's area relative to the tree's unscrolled content, without the expander glyph.</summary>
        internal Rectangle InternalBounds
        {
            get
            {
                return this.internalBounds;
            }
        }

        /// <summary>Gets the item's area relative to the tree's unscrolled content, with the expander glyph.</summary>
        internal Rectangle InternalBoundsWithGlyph
        {
            get
            {
                return this.internalBoundsWithGlyph;
            }
        }

        /// <summary>Gets or sets the collection that holds the item.</summary>
        internal TreeViewItemCollection OwningCollection { get; set; }

        /// <summary>Gets the provider that shows the item to UI Automation.</summary>
        internal TreeViewItemUIAProvider UIAProvider
        {
            get
            {
                return this.uiaProvider ?? (this.uiaProvider = new TreeViewItemUIAProvider(this));
            }
        }

        /// <summary>Gets a value indicating whether the tree holding the item has the focus.</summary>
        protected internal bool WindowFocused
        {
            get
            {
                return this.OwningTree != null && this.OwningTree.ContainsFocus;
            }
        }

        /// <summary>Gets the last item shown in the rows of this item and its descendants.</summary>
        private TreeViewItem LastVisibleItem
        {
            get
            {
                TreeViewItem last = this;
                while (last.IsExpanded)
                {
                    TreeViewItem child = null;
                    foreach (TreeViewItem item in last.Items)
                    {
                        if (item.Visible)
                        {
                            child = item;
                        }
                    }

                    if (child == null)
                    {
                        break;
                    }

                    last = child;
                }

                return last;
            }
        }
        #endregion
        #region Events

        /// <summary>Occurs when the item has been selected or deselected, or has got or lost the focus.</summary>
        public event EventHandler<SelectionStateChangedEventArgs> SelectionStateChanged;
        #endregion

        #region Methods

        /// <summary>Adds the item to the selection of its tree.</summary>
        public void AddToSelection()
        {
            this.SetSelected(true);
        }

        /// <summary>Hides the item's children.</summary>
        public void Collapse()
        {
            this.SetExpanded(false);
        }

        /// <summary>Collapses the item and all its descendants.</summary>
        public void CollapseAll()
        {
            this.Update(() => this.SetExpandedRecursive(false, int.MaxValue));
        }

        /// <summary>Removes the item from the selection of its tree.</summary>
        public void Deselect()
        {
            this.Deselect(false);
        }

        /// <summary>Removes the item, and if asked its descendants, from the selection of its tree.</summary>
        /// <param name="recursive">Whether the descendants are deselected as well.</param>
        public void Deselect(bool recursive)
        {
            this.Deselect(recursive, null);
        }

        /// <summary>Removes the item, and if asked its descendants, from the selection of its tree, sparing one item.</summary>
        /// <param name="recursive">Whether the descendants are deselected as well.</param>
        /// <param name="ignoredItem">The item that stays as it is.</param>
        public void Deselect(bool recursive, TreeViewItem ignoredItem)
        {
            if (this != ignoredItem)
            {
                this.SetSelected(false);
            }

            if (recursive)
            {
                foreach (TreeViewItem item in this.Items)
                {
                    item.Deselect(true, ignoredItem);
                }
            }
        }

        /// <summary>Shows the item's children.</summary>
        public void Expand()
        {
            this.SetExpanded(true);
        }

        /// <summary>Expands the item and all its descendants.</summary>
        public void ExpandAll()
        {
            this.Update(() => this.SetExpandedRecursive(true, int.MaxValue));
        }

        /// <summary>Expands the item and its descendants down to the given number of levels below the item.</summary>
        /// <param name="level">The number of levels below the item that shall be shown; 0 expands nothing.</param>
        public void ExpandToLevel(int level)
        {
            this.Update(() => this.SetExpandedRecursive(true, level));
        }

        /// <summary>Makes the item the only selected one of its tree.</summary>
        public void Select()
        {
            this.SetSelected(true);
            if (this.OwningTree != null)
            {
                this.OwningTree.DeselectAll(this);
            }
        }

        /// <summary>Returns where the given point hits the item or one of its visible descendants.</summary>
        /// <param name="x">The x coordinate in client coordinates of the tree.</param>
        /// <param name="y">The y coordinate in client coordinates of the tree.</param>
        /// <returns>The hit item and location, or <see cref="TreeViewHitTestInfo.None"/>.</returns>
        protected internal TreeViewHitTestInfo HitTest(int x, int y)
        {
            if (this.Visible && this.OwningTree != null)
            {
                Rectangle row = this.BoundsWithGlyph;
                if (y >= row.Top && y < row.Bottom)
                {
                    if (this.Items.Count != 0 && x >= row.Left && x < this.Bounds.Left)
                    {
                        return new TreeViewHitTestInfo(this, TreeViewHitTestLocations.PlusMinus);
                    }

                    if (this.Bounds.Contains(x, y))
                    {
                        return new TreeViewHitTestInfo(this, TreeViewHitTestLocations.Item);
                    }
                }
                else if (this.IsExpanded)
                {
                    foreach (TreeViewItem item in this.Items)
                    {
                        TreeViewHitTestInfo hitTestInfo = item.HitTest(x, y);
                        if (hitTestInfo.Location != TreeViewHitTestLocations.None)
                        {
                            return hitTestInfo;
                        }
                    }
                }
            }

            return TreeViewHitTestInfo.None;
        }

        /// <summary>Called by the tree on a click while the item has the focus.</summary>
        protected internal virtual void OnClick(EventArgs e)
        {
        }

        /// <summary>Called by the tree on a double click while the item has the focus.</summary>
        protected internal virtual void OnDoubleClick(EventArgs e)
        {
        }

        /// <summary>Called by the tree on a key it does not handle itself while the item has the focus.</summary>
        protected internal virtual void OnKeyDown(KeyEventArgs e)
        {
        }

        /// <summary>Called by the tree on a key press while the item has the focus.</summary>
        protected internal virtual void OnKeyPress(KeyPressEventArgs e)
        {
        }

        /// <summary>Called by the tree on a key release while the item has the focus.</summary>
        protected internal virtual void OnKeyUp(KeyEventArgs e)
        {
        }

        /// <summary>Called by the tree on a mouse click on the item.</summary>
        protected internal virtual void OnMouseClick(MouseEventArgs e)
        {
        }

        /// <summary>Called by the tree on a mouse double click on the item.</summary>
        protected internal virtual void OnMouseDoubleClick(MouseEventArgs e)
        {
        }

        /// <summary>Called by the tree when a mouse button is pressed on the item.</summary>
        protected internal virtual void OnMouseDown(MouseEventArgs e)
        {
        }

        /// <summary>Called by the tree when the mouse enters the item.</summary>
        protected internal virtual void OnMouseEnter(EventArgs e)
        {
        }

        /// <summary>Called by the tree when the mouse rests over it while the item has the focus.</summary>
        protected internal virtual void OnMouseHover(EventArgs e)
        {
        }

        /// <summary>Called by the tree when the mouse leaves the item.</summary>
        protected internal virtual void OnMouseLeave(EventArgs e)
        {
        }

        /// <summary>Called by the tree when a mouse button is released on the item.</summary>
        protected internal virtual void OnMouseUp(MouseEventArgs e)
        {
        }

        /// <summary>Draws the item's content into its <see cref="Bounds"/>.</summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        protected internal abstract void OnPaint(PaintEventArgs e);

        /// <summary>Called by the tree before a key is handled while the item has the focus.</summary>
        protected internal virtual void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
        }

        /// <summary>Called by the tree when it gets the focus while the item has the focus.</summary>
        /// <remarks>Gives the item back the focus flag the tree cleared when it lost the focus.</remarks>
        protected internal virtual void OnWindowGotFocus(EventArgs e)
        {
            this.Focused = true;
        }

        /// <summary>Called by the tree when it loses the focus while the item has the focus.</summary>
        protected internal virtual void OnWindowLostFocus(EventArgs e)
        {
        }

        /// <summary>Raises the <see cref="SelectionStateChanged"/> event and repaints the item's row.</summary>
        /// <param name="e">A <see cref="SelectionStateChangedEventArgs"/> that contains the event data.</param>
        protected virtual void OnSelectionStateChanged(SelectionStateChangedEventArgs e)
        {
            this.SelectionStateChanged?.Invoke(this, e);
            if (this.OwningTree != null)
            {
                this.OwningTree.InvalidateInternal(this.BoundsWithGlyph);
            }
        }

        /// <summary>Takes over the tree's scroll position into <see cref="Bounds"/>.</summary>
        internal void OnParentScroll()
        {
            if (this.OwningTree != null)
            {
                this.scrollPosition = this.OwningTree.AutoScrollPosition;
            }
        }

        /// <summary>Lays out the item and its visible descendants below the previous visible sibling, or below the parent,
        ///     and raises the tree's <see cref="TreeView.MaxContentWidth"/> to their width.</summary>
        internal void UpdateBounds()
        {
            TreeView tree = this.OwningTree;
            if (tree == null)
            {
                return;
            }

            int y = this.Parent != null ? this.Parent.internalBounds.Bottom : 0;
            for (TreeViewItem sibling = this.PrevSibling; sibling != null; sibling = sibling.PrevSibling)
            {
                if (sibling.Visible)
                {
                    y = sibling.internalBoundsWithChild.Bottom;
                    break;
                }
            }

            this.Layout(tree, this.IndentLevel * tree.IndentWidth, y);
            this.OnParentScroll();
        }

        /// <summary>Returns the item at the given distance in the holding collection, or <c>null</c>.</summary>
        private TreeViewItem GetSibling(int offset)
        {
            if (this.OwningCollection == null)
            {
                return null;
            }

            int index = this.OwningCollection.IndexOf(this) + offset;
            return index >= 0 && index < this.OwningCollection.Count ? this.OwningCollection[index] : null;
        }

        /// <summary>Sets the unscrolled bounds of the item and its visible descendants from the given position on.</summary>
        /// <returns>The y coordinate below the last row laid out.</returns>
        private int Layout(TreeView tree, int x, int y)
        {
            this.internalBoundsWithGlyph = new Rectangle(x, y, tree.IndentWidth + this.MinimumWidth, tree.ItemHeight);
            this.internalBounds = new Rectangle(x + tree.IndentWidth, y, this.MinimumWidth, tree.ItemHeight);
            int right = this.internalBoundsWithGlyph.Right;
            int bottom = this.internalBoundsWithGlyph.Bottom;
            if (this.IsExpanded)
            {
                foreach (TreeViewItem item in this.Items)
                {
                    if (item.Visible)
                    {
                        bottom = item.Layout(tree, x + tree.IndentWidth, bottom);
                        right = Math.Max(right, item.internalBoundsWithChild.Right);
                    }
                }
            }

            this.internalBoundsWithChild = new Rectangle(x, y, right - x, bottom - y);
            tree.MaxContentWidth = Math.Max(tree.MaxContentWidth, right);
            return bottom;
        }

        /// <summary>Sets <see cref="IsExpanded"/>, and on a change updates the tree's bounds and repaints it.</summary>
        private void SetExpanded(bool value)
        {
            if (value != this.isExpanded)
            {
                this.isExpanded = value;
                this.UpdateTree();
            }
        }

        /// <summary>Sets <see cref="IsExpanded"/> of the item and its descendants down to the given number of levels.</summary>
        private void SetExpandedRecursive(bool value, int level)
        {
            if (level > 0)
            {
                this.SetExpanded(value);
                foreach (TreeViewItem item in this.Items)
                {
                    item.SetExpandedRecursive(value, level - 1);
                }
            }
        }

        /// <summary>Sets <see cref="IsSelected"/>, and on a change raises <see cref="SelectionStateChanged"/>.</summary>
        private void SetSelected(bool value)
        {
            if (this.OwningTree != null)
            {
                this.OwningTree.DeselectAllNecessary = true;
            }

            if (value != this.isSelected)
            {
                this.isSelected = value;
                this.OnSelectionStateChanged(new SelectionStateChangedEventArgs(this.isSelected, this.focused));
            }
        }

        /// <summary>Turns unscrolled coordinates into client coordinates of the tree.</summary>
        private Rectangle ToClient(Rectangle internalRectangle)
        {
            internalRectangle.Offset(this.scrollPosition);
            return internalRectangle;
        }

        /// <summary>Runs the given change of several items as one update of the tree.</summary>
        private void Update(Action change)
        {
            TreeView tree = this.OwningTree;
            if (tree != null)
            {
                tree.BeginUpdate();
            }

            change();
            if (tree != null)
            {
                tree.EndUpdate();
            }
        }

        /// <summary>Updates the tree's bounds and repaints it after a change of the item's layout.</summary>
        private void UpdateTree()
        {
            TreeView tree = this.OwningTree;
            if (tree != null)
            {
                if (!tree.IsUpdateLocked)
                {
                    tree.UpdateBoundsInternal();
                }

                tree.InvalidateInternal();
            }
        }
        #endregion
    }
}
