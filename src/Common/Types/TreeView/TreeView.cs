using torneTec.Common.Automation;
using torneTec.Common.Interop.Structures;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Automation.Provider;
using System.Windows.Forms;

namespace torneTec.Common.Types.TreeView
{
    /// <summary>Represents a tree or a skeleton of such.</summary>
    public class TreeView : UserControl
    {
        #region Fields
        /// <summary>
        /// Extra pixels added to the font height to get the row height, and also the left margin
        /// kept when scrolling horizontally to the focused item. For example, a 13 pixel font gives
        /// 17 pixel rows.
        /// </summary>
        private const int HeightOffset = 4;
        /// <summary>
        /// Shared by all tree views. Once the automation library fails to load, the flag is never
        /// queried again.
        /// </summary>
        private static bool checkAutomationFlag = true;
        private readonly ToolTip toolTip;
        private System.Windows.Forms.Timer automationInvalidationTimer;
        private DateTime automationInvalidationTimerStartTime;
        private bool automationUpdateBoundsRequired;
        private TreeViewItem focusedItem;
        private int indentWidth = 15;
        private TreeViewItem mouseEnteredTreeViewItem;
        private SelectionMode selectionMode = torneTec.Common.Types.TreeView.SelectionMode.OnlyVisible;
        /// <summary>
        /// The anchor for Shift range selection. It is null when no range is in progress, and it is
        /// cleared by a plain mouse click and by a tree reset.
        /// </summary>
        internal TreeViewItem SelectionStartItem;
        private bool updateBoundsRequired;
        /// <summary>
        /// The nesting depth of BeginUpdate calls. Bounds are recalculated and the control
        /// repainted only when the outermost EndUpdate brings this back to zero.
        /// </summary>
        private int updateLock;
        private torneTec.Common.Types.Visualization.TreeView.TreeViewUIAProvider uiaProvider;
        #endregion
        #region Constructors

        /// <summary>Creates a new instance of a tree view.</summary>
        public TreeView()
        {
            this.MaxContentWidth = 0;
            this.Items = new TreeViewItemCollection(this, null);
            // The row height follows the font. OnFontChanged recomputes it with the same formula,
            // so any row layout that assumes a fixed height breaks after a font change.
            this.ItemHeight = this.FontHeight + HeightOffset;
            this.BackColor = SystemColors.Window;
            this.DoubleBuffered = true;
            this.toolTip = new ToolTip();
            // Registers the control with the tooltip using empty text, so that
            // UpdateMouseEnteredElement can later switch the text per hovered item.
            this.toolTip.SetToolTip(this, string.Empty);
            this.Name = nameof(TreeView);
        }
        #endregion

        #region Properties

        /// <summary>Gets or sets the currently focused item in the treeview.</summary>
        public TreeViewItem FocusedItem
        {
            get
            {
                return this.focusedItem;
            }
            set
            {
                // Only the previous and the new item change their Focused flag. Assigning the same
                // item again does nothing.
                if (value != this.focusedItem)
                {
                    if (this.focusedItem != null && this.focusedItem.Focused)
                    {
                        this.focusedItem.Focused = false;
                    }

                    this.focusedItem = value;
                    // The check avoids setting Focused again when the item already has it. Setting
                    // Focused on an item may in turn assign this property, and the equality check
                    // above ends that loop.
                    if (this.focusedItem != null && !this.focusedItem.Focused)
                    {
                        this.focusedItem.Focused = true;
                    }
                }
            }
        }

        /// <summary>Gets or sets the indent width of element's blocks on subsequent levels.</summary>
        public int IndentWidth
        {
            get
            {
                return this.indentWidth;
            }
            set
            {
                this.indentWidth = value;
            }
        }

        /// <summary>Gets or sets the height of the items within the tree view.</summary>
        public int ItemHeight { get; set; }

        /// <summary>Gets the collection of items that belong the the tree view as a whole.</summary>
        public TreeViewItemCollection Items { get; private set; }

        /// <summary>Gets the currently selected <see cref="TreeViewItem"/>s.</summary>
        public TreeViewItem[] Selection
        {
            get
            {
                // Walks the whole tree depth first, parents before children, so the array follows
                // tree order rather than the order of selection. Every read builds a new array.
                var sList = new List<TreeViewItem>();
                foreach (TreeViewItem item in this.Items)
                {
                    if (item.IsSelected)
                    {
                        sList.Add(item);
                    }

                    this.GetSelectedChildren(sList, item);
                }

                return sList.ToArray();
            }
        }

        /// <summary>Gets or sets the selection mode that should be used within the tree view.</summary>
        public SelectionMode SelectionMode
        {
            get
            {
                return this.selectionMode;
            }
            set
            {
                if (value != this.selectionMode)
                {
                    this.selectionMode = value;
                    // The focus is dropped and the selection cleared on every real mode change,
                    // because an existing range may not be valid under the new mode's rules.
                    this.FocusedItem = null;
                    this.DeselectAll();
                }
            }
        }

        /// <summary>Gets or sets a value indicating whether all items of te treeview should be marked as not-selected.</summary>
        /// <remarks>This can be necessary if you directly call the Select() and Deselect() methods on a <see
        ///     cref="TreeViewItem"/>.</remarks>
        internal bool DeselectAllNecessary { get; set; }

        /// <summary>Gets a value indicating whether updating visualization shall be blocked (see BeginUpdate() and EndUpdate()).</summary>
        internal bool IsUpdateLocked
        {
            get
            {
                return this.updateLock != 0;
            }
        }

        /// <summary>Gets or sets the maximum width of the items's content that are currently displayed.</summary>
        internal int MaxContentWidth { get; set; }

        private static bool IsAutomated
        {
            get
            {
                // If the automation library is missing, DllNotFoundException is caught once and
                // the result is treated as not automated from then on. Any other exception still
                // propagates.
                if (checkAutomationFlag)
                {
                    try
                    {
                        return AutomationFlag.IsAutomated;
                    }
                    catch (DllNotFoundException)
                    {
                        checkAutomationFlag = false;
                    }
                }

                return false;
            }
        }

        private bool IsDCVisible
        {
            get
            {
                bool isVisible = true;
                // Reading Handle creates the window handle if it does not exist yet. The DC is
                // released at once, and only the clip box is kept.
                IntPtr handle = this.Handle;
                IntPtr dc = TreeView.GetDC(handle);
                RECT clippingRectangle;
                TreeView.GetClipBox(dc, out clippingRectangle);
                TreeView.ReleaseDC(handle, dc);

                // An empty clip box, for example when the control is hidden or fully covered,
                // counts as not visible. The bounds update is then postponed until the next paint.
                if (clippingRectangle.right - clippingRectangle.left <= 0 || clippingRectangle.bottom - clippingRectangle.top <= 0)
                {
                    isVisible = false;
                }

                return isVisible;
            }
        }
        #endregion
        #region Events

        /// <summary>Occurs when the context menu has been requested for the TreeView.</summary>
        /// <remarks>Handle this event to manually add or remove context menu items for the TreeView.</remarks>
        public event EventHandler ContextMenuRequested;

        /// <summary>Occurs when item was added or removed in the tree.</summary>
        public event NotifyCollectionChangedEventHandler TreeChanged;
        #endregion

        #region Methods

        /// <summary>Marks a start for a more efficient update of the visual state of the tree.</summary>
        public void BeginUpdate()
        {
            this.updateLock++;
        }

        /// <summary>Removes all items from the tree.</summary>
        public void Clear()
        {
            this.BeginUpdate();
            this.Items.Clear();
            this.EndUpdate();
        }

        /// <summary>Collapes all sub items.</summary>
        public void CollapseAll()
        {
            this.BeginUpdate();
            foreach (TreeViewItem item in this.Items)
            {
                item.CollapseAll();
            }

            this.EndUpdate();
        }

        /// <summary>Deselects all items within the tree view.</summary>
        public void DeselectAll()
        {
            // A full pass over the tree is made only when the flag says that some item may be
            // selected outside the normal paths. The flag is reset in every case.
            if (this.DeselectAllNecessary)
            {
                foreach (TreeViewItem item in this.Items)
                {
                    item.Deselect(true);
                }
            }

            this.DeselectAllNecessary = false;
        }

        /// <summary>Marks the end for a more efficient update of the visual state of the tree.</summary>
        public void EndUpdate()
        {
            // Only the outermost EndUpdate recalculates bounds and repaints. Inner calls just
            // decrement, and the count never goes below zero, so an extra EndUpdate is harmless.
            if (this.updateLock == 1)
            {
                this.updateLock--;
                this.UpdateBoundsInternal();
                this.Invalidate();
            }
            else
            {
                this.updateLock = Math.Max(0, this.updateLock - 1);
            }
        }

        /// <summary>Expands all sub items.</summary>
        public void ExpandAll()
        {
            this.BeginUpdate();
            foreach (TreeViewItem item in this.Items)
            {
                this.ExpandAll(item);
            }

            this.EndUpdate();
        }

        /// <summary>Expand all items to the given level within the tree view.</summary>
        /// <param name="level">The level up to which the tree view shall be expanded.</param>
        public void ExpandToLevel(int level)
        {
            this.BeginUpdate();
            // Collapsing first means items deeper than the given level do not stay expanded from
            // an earlier state.
            this.CollapseAll();
            foreach (TreeViewItem item in this.Items)
            {
                item.ExpandToLevel(level);
            }

            this.EndUpdate();
        }

        /// <summary>Scrolls to the specified point.</summary>
        /// <param name="p">The new scroll position.</param>
        public void ScrollTo(Point p)
        {
            this.AutoScrollPosition = p;
            this.SendScrollInfoToChildren();
            this.Invalidate();
        }

        /// <summary>Scrolls to the current focused item.</summary>
        public void ScrollToFocusedItem()
        {
            if (this.FocusedItem != null)
            {
                Point sp = this.AutoScrollPosition;
                if (this.FocusedItem.Bounds.Y < 0)
                {
                    // The item is above the visible area, so the vertical offset grows by the
                    // amount it is hidden. AutoScrollPosition reads back negative while it is set
                    // with positive values, which is why Math.Abs is used. For example, a position
                    // of (0,-40) and an item at Y=-17 give 57.
                    sp = new Point(Math.Abs(sp.X), Math.Abs(sp.Y - this.FocusedItem.Bounds.Y));
                }

                if (this.FocusedItem.Bounds.Y + this.ItemHeight > this.ClientSize.Height)
                {
                    // Scrolls so that the item's bottom edge lines up with the bottom of the
                    // client area. For example, an item at internal Y 200, a client height of 150
                    // and a row height of 17 give 50 + 17 = 67.
                    int y = this.FocusedItem.InternalBoundsWithGlyph.Y - this.ClientSize.Height + this.ItemHeight;
                    sp = new Point(Math.Abs(sp.X), y);
                }

                if (this.FocusedItem.Bounds.Right > this.ClientRectangle.Right)
                {
                    // Scrolls horizontally to the item's left edge only if that edge, less the
                    // margin, is currently to the right of the control's left side. The value is
                    // limited by the scroll maximum.
                    if (this.FocusedItem.BoundsWithGlyph.Left - TreeView.HeightOffset > 0)
                    {
                        int x = Math.Min(this.HorizontalScroll.Maximum, this.FocusedItem.InternalBoundsWithGlyph.Left);
                        sp = new Point(x, Math.Abs(sp.Y));
                    }
                }

                if (this.FocusedItem.BoundsWithGlyph.Left - TreeView.HeightOffset < 0)
                {
                    // Scrolls left so that the glyph starts HeightOffset pixels inside the left
                    // edge.
                    sp = new Point(Math.Abs(sp.X) + this.FocusedItem.BoundsWithGlyph.Left - TreeView.HeightOffset, Math.Abs(sp.Y));
                }

                // Only scroll if the new location is different from the old one.
                if (sp != this.AutoScrollPosition)
                {
                    // Only the vertical part of the computed position is applied. The horizontal
                    // offset worked out above is discarded here.
                    this.AutoScrollPosition = new Point(this.AutoScrollPosition.X, sp.Y);
                    this.SendScrollInfoToChildren();
                }
            }
        }

        /// <summary>Select the given items.</summary>
        /// <param name="items">The items that shall be select.</param>
        public virtual void SelectRange(IEnumerable<TreeViewItem> items)
        {
            // Null entries are skipped. Items are added to the existing selection, which is not
            // cleared first.
            foreach (TreeViewItem item in items.Where(item => item != null))
            {
                item.AddToSelection();
            }
        }

        /// <summary>Deselects all item with the exception of the given one.</summary>
        /// <param name="ignoredItem">The item that should not be deselected.</param>
        internal void DeselectAll(TreeViewItem ignoredItem)
        {
            // Deselect is passed the ignored item so that it stays selected while the rest of each
            // subtree is cleared.
            foreach (TreeViewItem item in this.Items)
            {
                item.Deselect(true, ignoredItem);
            }
        }

        /// <summary>Returns the item that is display for the visual row at the given row index.</summary>
        /// <param name="rowIndex">The zero-based row index.</param>
        /// <returns>The item that is display for the visual row at the given row index or <c>null</c> if the given index is out of 
        /// range.</returns>
        internal TreeViewItem GetVisibleItemByRowIndex(int rowIndex)
        {
            // Assumes every visible row is exactly ItemHeight pixels tall and starts at an
            // internal Y of zero. For example, row 3 with 17 pixel rows looks for internal Y 51.
            int startPosition = rowIndex * this.ItemHeight;
            TreeViewItem item = null;

            foreach (TreeViewItem treeRoot in this.Items)
            {
                item = this.GetItemByRowIndex(treeRoot, startPosition);
                if (item != null)
                {
                    break;
                }
            }

            return item;
        }

        /// <summary>Performs a control invalidate operation or starts a timer to perform it later if required.</summary>
        internal void InvalidateInternal()
        {
            // During automated runs, repaints are always collected into a single delayed
            // invalidation, even when the update lock is held.
            if (TreeView.IsAutomated)
            {
                this.StartAutomationInvalidationTimer();
            }
            else
            {
                if (!this.IsUpdateLocked)
                {
                    this.Invalidate();
                }
            }
        }

        /// <summary>Performs a control invalidate operation or starts a timer to perform it later if required.</summary>
        /// <param name="recangle">The rectangle to invalidate.</param>
        internal void InvalidateInternal(Rectangle recangle)
        {
            if (TreeView.IsAutomated)
            {
                this.StartAutomationInvalidationTimer();
            }
            else
            {
                if (!this.IsUpdateLocked)
                {
                    this.Invalidate(recangle);
                }
            }
        }

        /// <summary>Initiates an update of the tree's bounds to fit the currently displayed nodes.</summary>
        /// <remarks>This method depends on the <see cref="TreeViewItem"/>.UpdateBounds() methods.</remarks>
        protected internal void UpdateBoundsInternal()
        {
            // When nothing is visible, only a flag is set. OnPaint then performs the synchronous
            // update once the control is painted again.
            if (!this.IsDCVisible)
            {
                this.updateBoundsRequired = true;
            }
            else if (TreeView.IsAutomated)
            {
                // During automation the bounds update is delayed until the timer tick, and that
                // tick runs the update.
                this.automationUpdateBoundsRequired = true;
                this.StartAutomationInvalidationTimer();
            }
            else
            {
                this.UpdateBoundsInternal(false);
            }
        }

        /// <summary>Initiates an update of the tree's bounds to fit the currently displayed nodes.</summary>
        /// <remarks>This method depends on the <see cref="TreeViewItem"/>.UpdateBounds() methods.</remarks>
        /// <param name="synchronous">If <c>true</c> the method will work synchronously otherwise it marks the tree's bounds as
        ///     invalid and starts an asynchronous call that will execute this method again synchronously immediately afterwards. This
        ///     asynchronous call delivers the possibility to deactivate all other invocation of UpdateBoundsInternal calls and allow
        ///     this to be the only one at a given time. In this case BeginInvoke will throw an InvalidOperationException if the
        ///     control has not yet received a window handle since it is created.</param>
        internal void UpdateBoundsInternal(bool synchronous)
        {
            if (synchronous)
            {
                // The updateBoundsRequired flag is cleared before the item updates run, so that a
                // request arriving during the update marks the bounds dirty again.
                if (!this.IsUpdateLocked && this.updateBoundsRequired)
                {
                    // Only the top-level items are listed here. Each item's UpdateBounds is
                    // expected to handle its own children and to raise MaxContentWidth.
                    TreeViewItem[] visibleNodes = this.Items.Where(i => i.Visible).ToArray();
                    this.MaxContentWidth = 0;
                    this.updateBoundsRequired = false;
                    foreach (TreeViewItem node in visibleNodes)
                    {
                        node.UpdateBounds();
                    }

                    if (visibleNodes.Length != 0)
                    {
                        TreeViewItem lastNode = visibleNodes[visibleNodes.Length - 1];
                        // The scroll area height is taken from the last visible root: its internal
                        // Y plus the height of it and its children. This relies on the roots being
                        // laid out in order.
                        int scrollAreaHeight = lastNode.BoundsWithChild.Height + lastNode.InternalBounds.Y;
                        this.AutoScrollMinSize = new Size(this.MaxContentWidth, scrollAreaHeight);
                    }
                    else
                    {
                        this.SetAutoScrollMargin(0, 0);
                        this.AutoScrollMinSize = new Size(0, 0);
                    }

                    this.SendScrollInfoToChildren();
                }
            }
            else
            {
                // While an update is already pending, further requests are dropped, so many
                // changes lead to only one recalculation.
                if (!this.updateBoundsRequired)
                {
                    this.updateBoundsRequired = true;
                    if (this.IsHandleCreated)
                    {
                        // Posting the call through the message queue runs it after the current
                        // batch of changes. BeginInvoke needs a window handle, so without one the
                        // update runs directly.
                        this.BeginInvoke(new Action<bool>(this.UpdateBoundsInternal), true);
                    }
                    else
                    {
                        this.UpdateBoundsInternal(true);
                    }
                }
            }
        }

        /// <summary>Returns a <see cref="TreeViewHitTestInfo"/> structure that contains information about the location at the specified
        ///     coordinates within the treeview.</summary>
        /// <param name="p">The point to test.</param>
        /// <returns>A <see cref="TreeViewHitTestInfo"/> structure that contains information about the specified point in the
        ///     TreeView.</returns>
        protected internal TreeViewHitTestInfo HitTest(Point p)
        {
            return this.HitTest(p.X, p.Y);
        }

        /// <summary>Returns a <see cref="TreeViewHitTestInfo"/> structure that contains information about the location at the specified
        ///     coordinates within the treeview.</summary>
        /// <param name="x">The x coordinate to test.</param>
        /// <param name="y">The y coordinate to test.</param>
        /// <returns>A <see cref="TreeViewHitTestInfo"/> structure that contains information about the specified point in the
        ///     TreeView.</returns>
        protected internal TreeViewHitTestInfo HitTest(int x, int y)
        {
            return this.HitTest(x, y, Rectangle.Empty);
        }

        /// <summary>Returns a <see cref="TreeViewHitTestInfo"/> structure that contains information about the location at the specified
        ///     coordinates within the treeview.</summary>
        /// <param name="p">The point to test.</param>
        /// <param name="clipRectangle">The rectangle that shall be use for hit testing.</param>
        /// <returns>A <see cref="TreeViewHitTestInfo"/> structure that contains information about the specified point in the
        ///     TreeView.</returns>
        protected internal TreeViewHitTestInfo HitTest(Point p, Rectangle clipRectangle)
        {
            return this.HitTest(p.X, p.Y, clipRectangle);
        }

        /// <summary>Returns a <see cref="TreeViewHitTestInfo"/> structure that contains information about the location at the specified
        ///     coordinates within the treeview.</summary>
        /// <param name="x">The x coordinate to test.</param>
        /// <param name="y">The y coordinate to test.</param>
        /// <param name="clipRectangle">The rectangle that shall be use for hit testing.</param>
        /// <returns>A <see cref="TreeViewHitTestInfo"/> structure that contains information about the specified point in the
        ///     TreeView.</returns>
        protected internal TreeViewHitTestInfo HitTest(int x, int y, Rectangle clipRectangle)
        {
            // Takes the first visible root whose HitTest reports a location. The clip rectangle is
            // accepted but not used in this method.
            TreeViewHitTestInfo hitTestInfo = null;

            foreach (TreeViewItem treeRoot in this.Items)
            {
                if (treeRoot.Visible)
                {
                    hitTestInfo = treeRoot.HitTest(x, y);
                    // Assumes that an item's HitTest never returns null.
                    if (hitTestInfo.Location != TreeViewHitTestLocations.None)
                    {
                        break;
                    }
                }
            }

            // Hit testing failed, no item has been touched.
            return hitTestInfo ?? TreeViewHitTestInfo.None;
        }

        /// <summary>Raises the <see cref="ContextMenuRequested"/> event.</summary>
        /// <param name="e">Always <see cref="EventArgs.Empty"/>.</param>
        protected internal virtual void OnContextMenuRequested(EventArgs e)
        {
            this.ContextMenuRequested?.Invoke(this, e);
        }

        /// <summary>Raises the <see cref="TreeChanged"/> event.</summary>
        protected internal virtual void OnTreeChanged(NotifyCollectionChangedEventArgs e)
        {
            // A Reset notification means the items were replaced, so the focus and the range
            // anchor are dropped before handlers run. This keeps them from pointing at removed
            // items.
            if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                this.FocusedItem = null;
                this.SelectionStartItem = null;
            }

            this.TreeChanged?.Invoke(this, e);
        }

        /// <summary>Gets a value indicating whether the specified key is a regular input key or a special key that requires preprocessing.</summary>
        /// <param name="keyData">One of the <see cref="System.Windows.Forms.Keys">Keys</see> values.</param>
        /// <returns>True if the specified key is a regular input key; otherwise, <c>False</c>.</returns>
        protected override bool IsInputKey(Keys keyData)
        {
            // These combinations are claimed as input keys so that arrow navigation reaches
            // OnKeyDown instead of moving focus to another control. Shift alone is listed as well.
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                case Keys.Shift:
                case Keys.Shift | Keys.Up:
                case Keys.Shift | Keys.Down:
                    return true;

                default:
                    return base.IsInputKey(keyData);
            }
        }

        /// <summary>Overrides <see cref="Control.OnClick(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);

            // Handle click event for focused item.
            if (this.FocusedItem != null)
            {
                this.FocusedItem.OnClick(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnDoubleClick(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnDoubleClick(EventArgs e)
        {
            base.OnDoubleClick(e);

            // Handle double click event for focused item.
            if (this.FocusedItem != null)
            {
                this.FocusedItem.OnDoubleClick(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnFontChanged(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            this.ItemHeight = this.FontHeight + TreeView.HeightOffset;
            this.UpdateBoundsInternal();
            this.InvalidateInternal();
        }

        /// <summary>Overrides <see cref="Control.OnGotFocus(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            // When the control gains focus with nothing focused, the first selected item in tree
            // order becomes focused.
            if (this.FocusedItem == null && this.Items.Count != 0 && this.Selection.Length != 0)
            {
                this.FocusedItem = this.Selection[0];
            }

            this.InvalidateInternal();

            // Handle window got focus event for focused item.
            if (this.FocusedItem != null)
            {
                this.FocusedItem.OnWindowGotFocus(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnKeyDown(KeyEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="KeyEventArgs"/> that contains the event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The first arrow press with no focus only focuses and selects the first root. It does
            // not move past it.
            if (this.FocusedItem == null && this.Items.Count != 0 && (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down))
            {
                this.FocusedItem = this.Items[0];
                this.FocusedItem.Select();
                return;
            }

            if (this.FocusedItem != null)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        switch (e.Modifiers)
                        {
                            case Keys.Shift:
                                // The anchor is set only once per Shift range, so repeated
                                // Shift+arrow presses grow or shrink the range from the same
                                // start.
                                if (this.SelectionStartItem == null)
                                {
                                    this.SelectionStartItem = this.FocusedItem;
                                }

                                this.FocusedPrevItem();
                                this.SelectRange(this.FocusedItem);
                                break;

                            // Ctrl+arrow moves the focus without changing the selection.
                            case Keys.Control:
                                this.FocusedPrevItem();
                                break;

                            default:
                                this.SelectionStartItem = null;
                                this.FocusedPrevItem();
                                this.FocusedItem.Select();
                                break;
                        }

                        return;

                    case Keys.Down:
                        switch (e.Modifiers)
                        {
                            case Keys.Shift:
                                if (this.SelectionStartItem == null)
                                {
                                    this.SelectionStartItem = this.FocusedItem;
                                }

                                this.FocusedNextItem();
                                this.SelectRange(this.FocusedItem);
                                break;

                            case Keys.Control:
                                this.FocusedNextItem();
                                break;

                            default:
                                this.SelectionStartItem = null;
                                this.FocusedNextItem();
                                this.FocusedItem.Select();
                                break;
                        }

                        return;

                    case Keys.Space:
                        if (!this.FocusedItem.IsSelected)
                        {
                            this.FocusedItem.AddToSelection();
                        }
                        else
                        {
                            this.FocusedItem.Deselect();
                        }

                        return;

                    case Keys.Right:
                    case Keys.Add:
                        this.FocusedItem.Expand();
                        return;

                    case Keys.Left:
                    case Keys.Subtract:
                        this.FocusedItem.Collapse();
                        return;

                    case Keys.Multiply:
                        this.FocusedItem.ExpandAll();
                        return;
                }

                // Handle key down event for focused item.
                this.FocusedItem.OnKeyDown(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnKeyPress(KeyPressEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="KeyPressEventArgs"/> that contains the event data.</param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);

            // Handle key press event for focused item.
            if (this.FocusedItem != null)
            {
                this.FocusedItem.OnKeyPress(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnKeyUp(KeyEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="KeyEventArgs"/> that contains the event data.</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);

            // Handle key up event for focused item.
            if (this.FocusedItem != null)
            {
                this.FocusedItem.OnKeyUp(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnLostFocus(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnLostFocus(EventArgs e)
        {
            // Ignored while a child control still holds the focus, so the hover state and item
            // focus stay as they are.
            if (!this.ContainsFocus)
            {
                base.OnLostFocus(e);

                this.UpdateMouseEnteredElement(null);

                this.Invalidate();

                // Handle window lost focus event for focused item.
                if (this.FocusedItem != null)
                {
                    this.FocusedItem.OnWindowLostFocus(e);
                    // Only the item's Focused flag is cleared. FocusedItem still refers to it, so
                    // focus can be restored when the control gains focus again.
                    this.FocusedItem.Focused = false;
                }
            }
        }

        /// <summary>Overrides <see cref="Control.OnMouseClick(MouseEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);

            // Click, double click, move and up hit tests use Bounds, which is in parent
            // coordinates, while mouse down uses ClientRectangle. The clip argument is not used by
            // the hit test method.
            TreeViewHitTestInfo hittestInfo = this.HitTest(e.X, e.Y, this.Bounds);
            if (hittestInfo.Location != TreeViewHitTestLocations.None)
            {
                hittestInfo.HitItem.OnMouseClick(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnMouseDoubleClick(MouseEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            TreeViewHitTestInfo hittestInfo = this.HitTest(e.X, e.Y, this.Bounds);
            if (hittestInfo.Location != TreeViewHitTestLocations.None)
            {
                hittestInfo.HitItem.OnMouseDoubleClick(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnMouseDown(MouseEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            this.Focus();

            TreeViewHitTestInfo hittestInfo = this.HitTest(e.X, e.Y, this.ClientRectangle);

            // Change selected item.
            if (hittestInfo.Location != TreeViewHitTestLocations.None)
            {
                // A click on the expander only toggles expansion and leaves the selection and
                // focus unchanged.
                if (hittestInfo.Location == TreeViewHitTestLocations.PlusMinus)
                {
                    if (hittestInfo.HitItem.IsExpanded)
                    {
                        hittestInfo.HitItem.Collapse();
                    }
                    else
                    {
                        hittestInfo.HitItem.Expand();
                    }
                }
                else
                {
                    switch (Control.ModifierKeys)
                    {
                        case Keys.Shift:
                            if (this.SelectionStartItem == null)
                            {
                                // With no anchor and no focus, a Shift click selects the range
                                // from the first root to the clicked item.
                                if (this.FocusedItem == null && this.Items.Count != 0)
                                {
                                    this.FocusedItem = this.Items[0];
                                }

                                this.SelectionStartItem = this.FocusedItem;
                            }

                            this.SelectRange(hittestInfo.HitItem);

                            return;

                        // Ctrl+down only moves the focus and the anchor. The toggle of the
                        // selection happens in OnMouseUp.
                        case Keys.Control:
                            this.FocusedItem = hittestInfo.HitItem;
                            this.SelectionStartItem = hittestInfo.HitItem;
                            return;
                    }

                    // Handle mouse down event for specific item.
                    switch (e.Button)
                    {
                        case MouseButtons.Left:
                            this.SelectionStartItem = null;
                            hittestInfo.HitItem.OnMouseDown(e);
                            // A press on an already selected item keeps a multiple selection.
                            // OnMouseUp then reduces it to that item if no drag or other action
                            // intervened.
                            if (!hittestInfo.HitItem.IsSelected)
                            {
                                hittestInfo.HitItem.Select();
                            }

                            if (!hittestInfo.HitItem.Focused)
                            {
                                hittestInfo.HitItem.Focused = true;
                            }

                            break;

                        case MouseButtons.Right:
                            this.SelectionStartItem = null;
                            hittestInfo.HitItem.OnMouseDown(e);
                            if (!hittestInfo.HitItem.IsSelected)
                            {
                                hittestInfo.HitItem.Select();
                            }

                            if (!hittestInfo.HitItem.Focused)
                            {
                                hittestInfo.HitItem.Focused = true;
                            }

                            break;
                    }
                }
            }
            else
            {
                // A click on empty space clears the selection and the focus unless Ctrl is held.
                if (Control.ModifierKeys != Keys.Control)
                {
                    this.DeselectAll();
                    this.FocusedItem = null;
                }
            }
        }

        /// <summary>Overrides <see cref="Control.OnMouseHover(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnMouseHover(EventArgs e)
        {
            base.OnMouseHover(e);

            // Handle mouse hover event for focused item.
            if (this.FocusedItem != null)
            {
                this.FocusedItem.OnMouseHover(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnMouseLeave(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            this.UpdateMouseEnteredElement(null);
        }

        /// <summary>Overrides <see cref="Control.OnMouseMove(MouseEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            TreeViewHitTestInfo hittestInfo = this.HitTest(e.X, e.Y, this.Bounds);
            if (hittestInfo.Location != TreeViewHitTestLocations.None && hittestInfo.Location != TreeViewHitTestLocations.PlusMinus)
            {
                this.UpdateMouseEnteredElement(hittestInfo.HitItem);
            }
        }

        /// <summary>Overrides <see cref="Control.OnMouseUp(MouseEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            TreeViewHitTestInfo hittestInfo = this.HitTest(e.X, e.Y, this.Bounds);
            if (hittestInfo.Location != TreeViewHitTestLocations.None)
            {
                if (e.Button == MouseButtons.Left)
                {
                    if (Control.ModifierKeys == Keys.Control)
                    {
                        if (hittestInfo.HitItem != null)
                        {
                            if (hittestInfo.HitItem.IsSelected)
                            {
                                hittestInfo.HitItem.Deselect();
                            }
                            else if (this.Selection.Length == 0)
                            {
                                hittestInfo.HitItem.Select();
                            }
                            else
                            {
                                hittestInfo.HitItem.AddToSelection();
                            }
                        }
                    }
                    else if (Control.ModifierKeys == 0 && this.Selection != null && this.Selection.Length > 1 && hittestInfo.HitItem != null && hittestInfo.HitItem.Focused)
                    {
                        hittestInfo.HitItem.Select();
                    }
                }

                if (hittestInfo.HitItem != null)
                {
                    hittestInfo.HitItem.OnMouseUp(e);
                }
            }
        }

        /// <summary>Overrides <see cref="Control.OnMouseWheel(MouseEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            this.SendScrollInfoToChildren();
            this.InvalidateInternal();
        }

        /// <summary>Overrides <see cref="Control.OnPaint(PaintEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Runs any bounds update that was postponed while the control was not visible or that
            // was requested without a handle, before the items are drawn.
            if (this.updateBoundsRequired)
            {
                this.UpdateBoundsInternal(true);
            }

            base.OnPaint(e);
            this.Items.OnPaint(e);
        }

        /// <summary>Overrides <see cref="Control.OnPreviewKeyDown(PreviewKeyDownEventArgs)"/>.</summary>
        /// <param name="e">A <see cref="PreviewKeyDownEventArgs"/> that contains the event data.</param>
        protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
        {
            base.OnPreviewKeyDown(e);

            // Handle preview key down event for focused item.
            if (this.FocusedItem != null)
            {
                this.FocusedItem.OnPreviewKeyDown(e);
            }
        }

        /// <summary>Overrides <see cref="Control.OnResize(EventArgs)"/>.</summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.SendScrollInfoToChildren();
            this.InvalidateInternal();
        }

        /// <summary>Overrides <see cref="Control.OnScroll(ScrollEventArgs)"/>.</summary>
        /// <param name="se">A <see cref="ScrollEventArgs"/> that contains the event data.</param>
        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            this.Focus();
            this.SendScrollInfoToChildren();
        }

        /// <summary>Overrides <see cref="Control.WndProc(ref Message)"/>.</summary>
        /// <param name="m">The Windows Message to process.</param>
        protected override void WndProc(ref Message m)
        {
            const int WM_GETOBJECT = 0x003D;
            const int WM_CONTEXTMENU = 0x007B;

            switch (m.Msg)
            {
                case WM_GETOBJECT:
                    // Only the root object request is answered with this control's automation
                    // provider. Other object ids go to the default handling.
                    if ((long)m.LParam == AutomationInteropProvider.RootObjectId)
                    {
                        // Return a native provider
                        m.Result = AutomationInteropProvider.ReturnRawElementProvider(m.HWnd, m.WParam, m.LParam, this.UIAProvider);
                        return;
                    }

                    break;

                case WM_CONTEXTMENU:
                    // The event is raised and the message is still passed to the base class, so
                    // any standard context menu is also shown.
                    this.OnContextMenuRequested(EventArgs.Empty);
                    break;
            }

            base.WndProc(ref m);
        }

        /// <summary>Handles the Tick event of the automationInvalidationTimer control.</summary>
        private void AutomationInvalidationTimer_Tick(object sender, EventArgs e)
        {
            // The timer ticks every 500 ms, but acts only once 500 ms have passed since the last
            // request. Each new request pushes the repaint back, so a steady stream of changes
            // delays it until they stop.
            if (DateTime.Now - this.automationInvalidationTimerStartTime >= TimeSpan.FromMilliseconds(500))
            {
                this.automationInvalidationTimer.Stop();
                this.automationInvalidationTimer = null;
                if (this.automationUpdateBoundsRequired)
                {
                    this.automationUpdateBoundsRequired = false;
                    // The postponed update runs now, past the automation check that postponed it.
                    this.UpdateBoundsInternal(false);
                }

                this.Invalidate();
            }
        }

        /// <summary>Expands item and all subitems.</summary>
        /// <param name="item">Item to be expanded.</param>
        private void ExpandAll(TreeViewItem item)
        {
            item.Expand();
            foreach (TreeViewItem subItem in item.Items)
            {
                this.ExpandAll(subItem);
            }
        }

        /// <summary>Sets the focus an select the next item or the first one if no item has been selected so far.</summary>
        private void FocusedNextItem()
        {
            if (this.FocusedItem == null)
            {
                if (this.Items.Count != 0)
                {
                    this.FocusedItem = this.Items[0];
                }
            }
            else
            {
                // The step is made by setting Focused on the item, which is expected to update
                // FocusedItem. The last item stays focused at the end of the list.
                TreeViewItem nextItem = this.FocusedItem.NextVisibleItem;
                if (nextItem != null)
                {
                    nextItem.Focused = true;
                }
            }

            this.ScrollToFocusedItem();
        }

        /// <summary>Sets the focus an select the previous item or the first one if no item has been selected so far.</summary>
        private void FocusedPrevItem()
        {
            if (this.FocusedItem == null)
            {
                if (this.Items.Count != 0)
                {
                    this.FocusedItem = this.Items[0];
                }
            }
            else
            {
                TreeViewItem prevItem = this.FocusedItem.PrevVisibleItem;
                if (prevItem != null)
                {
                    prevItem.Focused = true;
                }
            }

            this.ScrollToFocusedItem();
        }

        /// <summary>Returns the item that is display for the given horizontal start position and all its subitems.</summary>
        /// <param name="item">The item to test.</param>
        /// <param name="startPosition">The horizontal start position that shall be used for test.</param>
        /// <returns>The item that is display for the given horizontal start position.</returns>
        private TreeViewItem GetItemByRowIndex(TreeViewItem item, int startPosition)
        {
            TreeViewItem currentItem = null;

            // Items that are hidden or inside a collapsed parent are skipped together with their
            // whole subtree.
            if (item.Visible && item.IsVisibleByExpandState)
            {
                if (item.InternalBounds.Y == startPosition)
                {
                    currentItem = item;
                }
                else
                {
                    foreach (TreeViewItem subItem in item.Items)
                    {
                        currentItem = this.GetItemByRowIndex(subItem, startPosition);

                        if (currentItem != null)
                        {
                            break;
                        }
                    }
                }
            }

            return currentItem;
        }

        /// <summary>Adds all children that are marked as selected to the given list.</summary>
        /// <param name="list">The list that receives the selected children.</param>
        /// <param name="item">Item owning the children to check.</param>
        private void GetSelectedChildren(ICollection<TreeViewItem> list, TreeViewItem item)
        {
            foreach (TreeViewItem subItem in item.Items)
            {
                if (subItem.IsSelected)
                {
                    list.Add(subItem);
                }

                this.GetSelectedChildren(list, subItem);
            }
        }

        /// <summary>Selects the elements in the range between <see cref="SelectionStartItem"/> and the given item.</summary>
        /// <param name="to">Item <see cref="SelectionStartItem"/> relates to.</param>
        private void SelectRange(TreeViewItem to)
        {
            TreeViewItem from = this.SelectionStartItem;
            if (to == null || from == null)
            {
                return;
            }

            // The item the user moved to is kept here, so it gets the focus even after the two
            // ends are swapped into top-to-bottom order.
            TreeViewItem focusedItem = to;
            if (from.InternalBounds.Y > to.InternalBounds.Y)
            {
                TreeViewItem tmp = to;
                to = from;
                from = tmp;
            }

            this.DeselectAll();

            var itemToSelect = new List<TreeViewItem>();
            if (this.Items.Count != 0)
            {
                TreeViewItem currentItem = from;
                int indentLevel = from.IndentLevel;
                // The walk stops at the target or at the end of the tree. If the target is never
                // reached, every item up to the end is selected.
                while (currentItem != to && currentItem != null)
                {
                    itemToSelect.Add(currentItem);

                    switch (this.SelectionMode)
                    {
                        case SelectionMode.OnlyVisible:
                            currentItem = currentItem.NextVisibleItem; // Can be null
                            continue;

                        case SelectionMode.All:
                            currentItem = currentItem.NextItem; // Can be null
                            continue;

                        case SelectionMode.OnlySameIndentLevel:
                            TreeViewItem tmpItem = currentItem.NextItem; // Can be null
                            // In the same-level mode, collapsed items and items at other levels
                            // are skipped. The target is always allowed as a stop, so the walk can
                            // end on it.
                            while (tmpItem != null && (!tmpItem.IsVisibleByExpandState || (tmpItem.IndentLevel != indentLevel && tmpItem != to)))
                            {
                                tmpItem = tmpItem.NextItem;
                            }

                            if (tmpItem != null && tmpItem.IndentLevel == indentLevel)
                            {
                                currentItem = tmpItem;
                            }
                            else
                            {
                                currentItem = null;
                            }

                            continue;

                        default:
                            break;
                    }

                    break;
                }

                // In the same-level mode the target is added only if it is on the anchor's level.
                if ((this.SelectionMode == SelectionMode.OnlySameIndentLevel && to.IndentLevel == indentLevel) || (this.SelectionMode != SelectionMode.OnlySameIndentLevel))
                {
                    itemToSelect.Add(to);
                }

                this.SelectRange(itemToSelect);
                focusedItem.Focused = true;
            }
        }

        /// <summary>Sends SetScrollInfo to all children.</summary>
        private void SendScrollInfoToChildren()
        {
            foreach (TreeViewItem item in this.Items)
            {
                this.SendScrollInfoToChildren(item);
            }
        }

        /// <summary>Sends SetScrollInfo to the specified item and all its children.</summary>
        /// <param name="item">Item to be updated that owns all all its children that shall be updated as well.</param>
        private void SendScrollInfoToChildren(TreeViewItem item)
        {
            item.OnParentScroll();
            foreach (TreeViewItem subItem in item.Items)
            {
                this.SendScrollInfoToChildren(subItem);
            }
        }

        /// <summary>Starts a timer to delay the control invalidation to fit the UI updated delay when automation is running.</summary>
        private void StartAutomationInvalidationTimer()
        {
            if (this.automationInvalidationTimer == null)
            {
                // A running timer is not restarted. Only its start time is moved forward, which
                // extends the quiet period.
                this.automationInvalidationTimerStartTime = DateTime.Now;
                this.automationInvalidationTimer = new System.Windows.Forms.Timer { Interval = 500 };
                this.automationInvalidationTimer.Tick += this.AutomationInvalidationTimer_Tick;
                this.automationInvalidationTimer.Start();
            }
            else
            {
                this.automationInvalidationTimerStartTime = DateTime.Now;
            }
        }

        /// <summary>Updates the field <see cref="mouseEnteredTreeViewItem"/>.</summary>
        private void UpdateMouseEnteredElement(TreeViewItem value)
        {
            if (this.mouseEnteredTreeViewItem != value)
            {
                if (this.mouseEnteredTreeViewItem != null)
                {
                    this.mouseEnteredTreeViewItem.OnMouseLeave(EventArgs.Empty);
                    this.toolTip.SetToolTip(this, string.Empty);
                }

                this.mouseEnteredTreeViewItem = value;

                if (this.mouseEnteredTreeViewItem != null)
                {
                    this.mouseEnteredTreeViewItem.OnMouseEnter(EventArgs.Empty);
                    // The tooltip text follows the hovered item. It is cleared when the pointer
                    // leaves an item, even before the next item is entered.
                    this.toolTip.SetToolTip(this, this.mouseEnteredTreeViewItem.ToolTipText);
                }
            }
        }

        internal torneTec.Common.Types.Visualization.TreeView.TreeViewUIAProvider UIAProvider
        {
            get
            {
                // Created on first request and then kept for the life of the control.
                return this.uiaProvider ?? (this.uiaProvider = new torneTec.Common.Types.Visualization.TreeView.TreeViewUIAProvider(this));
            }
        }

        [DllImport("user32.dll")]
        internal static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("gdi32.dll")]
        internal static extern int GetClipBox(IntPtr hdc, out RECT lprc);

        [DllImport("user32.dll")]
        internal static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);
        #endregion
    }
}
