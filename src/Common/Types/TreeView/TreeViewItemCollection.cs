using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Common.Types.TreeView
{
    /// <summary>The items of a <see cref="TreeView"/> as a whole or the children of a <see cref="TreeViewItem"/>.</summary>
    public class TreeViewItemCollection : IEnumerable<TreeViewItem>
    {
        #region Fields
        /// <summary>The size in pixels of the expander glyph's box.</summary>
        private const int GlyphSize = 8;
        private readonly List<TreeViewItem> items = new List<TreeViewItem>();
        private readonly TreeView tree;
        #endregion
        #region Constructors

        /// <summary>Creates a new collection.</summary>
        /// <param name="tree">The tree whose root items the collection holds, or <c>null</c> for the children of an item.</param>
        /// <param name="owner">The item whose children the collection holds, or <c>null</c> for the root items.</param>
        internal TreeViewItemCollection(TreeView tree, TreeViewItem owner)
        {
            this.tree = tree;
            this.Owner = owner;
        }
        #endregion

        #region Properties

        /// <summary>Gets the number of items in the collection.</summary>
        public int Count
        {
            get
            {
                return this.items.Count;
            }
        }

        /// <summary>Gets the item that owns the collection, or <c>null</c> for the root items.</summary>
        internal TreeViewItem Owner { get; private set; }

        /// <summary>Gets the tree the collection belongs to, or <c>null</c> while its owner is not in a tree.</summary>
        internal TreeView Tree
        {
            get
            {
                return this.Owner != null ? this.Owner.OwningTree : this.tree;
            }
        }

        /// <summary>Gets the item at the given index.</summary>
        /// <param name="index">The zero-based index of the item.</param>
        public TreeViewItem this[int index]
        {
            get
            {
                return this.items[index];
            }
        }
        #endregion

        #region Methods

        /// <summary>Adds an item at the end of the collection.</summary>
        /// <param name="item">The item to add.</param>
        public void Add(TreeViewItem item)
        {
            this.Insert(this.items.Count, item);
        }

        /// <summary>Removes all items from the collection.</summary>
        public void Clear()
        {
            foreach (TreeViewItem item in this.items)
            {
                item.OwningCollection = null;
            }

            this.items.Clear();
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        public IEnumerator<TreeViewItem> GetEnumerator()
        {
            return this.items.GetEnumerator();
        }

        /// <summary>Returns the index of the given item, or -1 if it is not in the collection.</summary>
        /// <param name="item">The item to look for.</param>
        public int IndexOf(TreeViewItem item)
        {
            return this.items.IndexOf(item);
        }

        /// <summary>Inserts an item at the given index.</summary>
        /// <param name="index">The zero-based index at which the item is inserted.</param>
        /// <param name="item">The item to insert.</param>
        public void Insert(int index, TreeViewItem item)
        {
            this.items.Insert(index, item);
            item.OwningCollection = this;
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, item, index));
        }

        /// <summary>Removes the given item from the collection.</summary>
        /// <param name="item">The item to remove.</param>
        /// <returns><c>true</c> if the item was in the collection.</returns>
        public bool Remove(TreeViewItem item)
        {
            int index = this.items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }

            this.items.RemoveAt(index);
            item.OwningCollection = null;
            this.OnChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, item, index));
            return true;
        }

        /// <summary>Returns an enumerator that iterates through the collection.</summary>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        /// <summary>Draws the visible items of the collection and the children of the expanded ones.</summary>
        /// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
        internal void OnPaint(PaintEventArgs e)
        {
            foreach (TreeViewItem item in this.items)
            {
                if (!item.Visible)
                {
                    continue;
                }

                Rectangle row = item.BoundsWithGlyph;
                if (e.ClipRectangle.IntersectsWith(row))
                {
                    if (item.Items.Count != 0)
                    {
                        DrawExpander(e.Graphics, new Rectangle(row.X, row.Y, row.Width - item.Bounds.Width, row.Height), item.IsExpanded);
                    }

                    if (item.IsSelected)
                    {
                        e.Graphics.FillRectangle(item.WindowFocused ? SystemBrushes.Highlight : SystemBrushes.Control, item.Bounds);
                    }

                    item.OnPaint(e);

                    if (item.Focused && item.WindowFocused)
                    {
                        ControlPaint.DrawFocusRectangle(e.Graphics, item.Bounds);
                    }
                }

                if (item.IsExpanded)
                {
                    item.Items.OnPaint(e);
                }
            }
        }

        /// <summary>Draws a plus or minus in a box centred in the given glyph area.</summary>
        private static void DrawExpander(Graphics graphics, Rectangle glyphArea, bool isExpanded)
        {
            var box = new Rectangle(glyphArea.X + (glyphArea.Width - GlyphSize) / 2, glyphArea.Y + (glyphArea.Height - GlyphSize) / 2, GlyphSize, GlyphSize);
            int middleX = box.X + GlyphSize / 2;
            int middleY = box.Y + GlyphSize / 2;
            graphics.DrawRectangle(SystemPens.GrayText, box);
            graphics.DrawLine(SystemPens.ControlText, box.Left + 2, middleY, box.Right - 2, middleY);
            if (!isExpanded)
            {
                graphics.DrawLine(SystemPens.ControlText, middleX, box.Top + 2, middleX, box.Bottom - 2);
            }
        }

        /// <summary>Tells the tree about a change of the collection and updates its bounds.</summary>
        private void OnChanged(NotifyCollectionChangedEventArgs e)
        {
            TreeView owningTree = this.Tree;
            if (owningTree != null)
            {
                owningTree.OnTreeChanged(e);
                if (!owningTree.IsUpdateLocked)
                {
                    owningTree.UpdateBoundsInternal();
                }

                owningTree.InvalidateInternal();
            }
        }
        #endregion
    }
}
