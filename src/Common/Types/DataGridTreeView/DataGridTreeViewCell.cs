/*
 * Draws a tree view inside the first column of a grid: indentation by level, dotted connector
 * lines, an expand/collapse glyph, an optional checkbox and an optional image, all to the left of
 * the cell text. Paint computes the indent and stores it as the cell style's left padding, so the
 * base text box paint starts the text after it. Paint then fills the reserved area and draws the
 * tree parts there. It also records cell-relative hit rectangles for the glyph and checkbox, which
 * OnMouseDown tests later, so clicks only work on cells that have been painted. The static
 * constructor picks the glyph renderers once for all cells.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace torneTec.Common.Types.DataGridTreeView
{
    internal class DataGridTreeViewCell : DataGridViewTextBoxCell
    {

        #region Private fields

        /// <summary>
        /// Gap before the image; it is added to the stored left padding only when the node has an
        /// image, and the image is drawn this far right of graphicsX.
        /// </summary>
        private const int InternalPadding = 6;
        /// <summary>
        /// Small spacing unit: the left margin of the tree, the gap after a checkbox, and half the
        /// side of the hand-drawn plus/minus box (8 px square).
        /// </summary>
        private const int Treeindent = 4;
        /// <summary>
        /// Horizontal pixels per tree level; each ancestor level and the node's own level add this
        /// much indent.
        /// </summary>
        private const int Levelindent = 19;
        private const int ExplorerGlyphPart = 2;
        private const int ExplorerGlyphClosedState = 1;
        private const int ExplorerGlyphOpenedState = 2;
        private static readonly VisualStyleRenderer PlusRenderer;
        private static readonly VisualStyleRenderer MinusRenderer;
        private static readonly bool RenderWithStyles;
        /// <summary>
        /// Starts true and is cleared by the static constructor when the explorer glyph elements
        /// are not defined; while true and styles are on, dotted connector lines are skipped and
        /// the glyph box is 20 px instead of 10.
        /// </summary>
        private static readonly bool UseWin7ExplorerStyle = true;
        private const string ExplorerStyleRendererClassName = "Explorer::TreeView";
        /// <summary>
        /// Hit rectangles relative to the cell (X from the cell's left edge, Y 0, full row height),
        /// written during Paint and tested against the cell-relative mouse location in OnMouseDown;
        /// both start empty, so they match no point until painted.
        /// </summary>
        private Rectangle expanderRectangle;
        private Rectangle checkBoxRectangle;

        /// <summary>
        /// Chooses glyph renderers in order: explorer tree-view glyphs first, then the classic
        /// TreeView Closed/Opened glyphs, and if visual styles are off or neither pair is defined,
        /// RenderWithStyles stays false and Paint draws a plain box with plus/minus lines instead.
        /// </summary>
        static DataGridTreeViewCell()
        {
            if (Application.RenderWithVisualStyles && VisualStyleRenderer.IsSupported)
            {
                RenderWithStyles = true;
                if (UseWin7ExplorerStyle)
                {
                    VisualStyleElement plusExpl = VisualStyleElement.CreateElement(ExplorerStyleRendererClassName, ExplorerGlyphPart, ExplorerGlyphClosedState);
                    VisualStyleElement minusExpl = VisualStyleElement.CreateElement(ExplorerStyleRendererClassName, ExplorerGlyphPart, ExplorerGlyphOpenedState);
                    // Both elements must exist; if either is missing, the classic glyphs are
                    // tried.
                    if (VisualStyleRenderer.IsElementDefined(minusExpl) && VisualStyleRenderer.IsElementDefined(plusExpl))
                    {
                        PlusRenderer = new VisualStyleRenderer(plusExpl);
                        MinusRenderer = new VisualStyleRenderer(minusExpl);
                    }
                    else
                    {
                        UseWin7ExplorerStyle = false;
                    }
                }
                if (!UseWin7ExplorerStyle)
                {
                    if (VisualStyleRenderer.IsElementDefined(VisualStyleElement.TreeView.Glyph.Closed)
                      && VisualStyleRenderer.IsElementDefined(VisualStyleElement.TreeView.Glyph.Opened))
                    {
                        PlusRenderer = new VisualStyleRenderer(VisualStyleElement.TreeView.Glyph.Closed);
                        MinusRenderer = new VisualStyleRenderer(VisualStyleElement.TreeView.Glyph.Opened);
                    }
                    else
                    {
                        RenderWithStyles = false;
                    }
                }
            }
            else
            {
                RenderWithStyles = false;
            }
        }

        #endregion

        /// <summary>
        /// Gets the node associated with the row this cell is a member of.
        /// </summary>
        private DataGridTreeViewNode OwningNode
        {
            get
            {
                // Null when the owning row is not a DataGridTreeViewNode; Paint and
                // NeededLeftPadding check for this, while the key and mouse handlers require a
                // node row.
                return this.OwningRow as DataGridTreeViewNode;
            }
        }

        /// <summary>
        /// Determines how much inset the cell must have.
        /// </summary>
        private int NeededLeftPadding(Graphics g)
        {
            DataGridTreeViewNode node = OwningNode;
            if (node == null)
            {
                return Treeindent;
            }

            // Sum of margin, one Levelindent per level plus one for the glyph column, checkbox,
            // image, and 2 px. Example: a level 0 node with no checkbox or image gives 4 + 19 + 0
            // + 0 + 2 = 25; at level 2 with a 13 px checkbox glyph it gives 4 + 57 + 17 + 0 + 2 =
            // 80.
            return Treeindent + (node.Level + 1) * Levelindent + GetCheckboxWidth(node, g) + GetImageWidth(node) + 2;
        }

        /// <summary>
        /// Gets width of checkbox for node +padding (only if shown), otherwise 0.
        /// </summary>
        private int GetCheckboxWidth(DataGridTreeViewNode node, Graphics g)
        {
            // Must agree with the condition Paint uses before drawing the checkbox, so the
            // reserved width and the drawn checkbox match; both the control-level switch and the
            // node's own flag are required.
            if (!node.DataGridTreeView.CheckBoxes || !node.ShowCheckBox)
            {
                return 0;
            }
            // The width includes Treeindent, so the checkbox is followed by a 4 px gap before the
            // image or text.
            return CheckBoxRenderer.GetGlyphSize(g, CheckBoxState.CheckedNormal).Width + Treeindent;
        }

        /// <summary>
        /// Gets width of image for node, otherwise 0.
        /// </summary>
        private int GetImageWidth(DataGridTreeViewNode node)
        {
            int width = 0;
            Image image = null;
            // An explicit Image takes precedence over an ImageList index; -1 means no list image.
            if (node.Image != null)
            {
                image = node.Image;
            }
            else if (node.ImageIndex != -1 && node.DataGridTreeView.ImageList != null)
            {
                image = node.DataGridTreeView.ImageList.Images[node.ImageIndex];
            }
            if (image != null)
            {
                width = image.Width;
                if (image.Height > this.ContentBounds.Height)
                {
                    // Scales the width in proportion when the image is taller than the content
                    // area. Example: a 32x32 image in a 16 px high content area gives 32 * 16 / 32
                    // = 16.
                    width = (int)(width * ((double)this.ContentBounds.Height / image.Height));
                }
            }
            return width;
        }

        #region Overriden base class methods

        /// <summary>
        /// Determines how the cell should react to the keypresses
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e, int rowIndex)
        {
            switch (e.KeyCode)
            {
                case Keys.Space:
                    // Space toggles Checked regardless of whether a checkbox is shown.
                    OwningNode.Checked = !OwningNode.Checked;
                    e.Handled = true;
                    break;
                case Keys.Left:
                    // Left collapses an expanded node; otherwise it moves the current cell to the
                    // parent row's first cell, and does nothing on a root node.
                    if (OwningNode.IsExpanded)
                    {
                        OwningNode.Collapse();
                    }
                    else
                    {
                        if (OwningNode.Parent != null)
                        {
                            OwningNode.DataGridTreeView.CurrentCell = OwningNode.Parent.Cells[0];
                        }
                    }
                    e.Handled = true;
                    break;
                case Keys.Right:
                    // Right calls Expand whenever the node is not expanded, without checking for
                    // children.
                    if (!OwningNode.IsExpanded)
                    {
                        OwningNode.Expand();
                    }
                    e.Handled = true;
                    break;
                case Keys.Multiply:
                    // Multiply toggles the whole subtree: Collapse(false) when expanded, ExpandAll
                    // otherwise.
                    if (OwningNode.IsExpanded)
                    {
                        OwningNode.Collapse(false);
                    }
                    else
                    {
                        OwningNode.ExpandAll();
                    }
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Determines how the cell should react to the mouse pressing down
        /// </summary>
        protected override void OnMouseDown(DataGridViewCellMouseEventArgs e)
        {
            // Only left clicks are handled here; other buttons go to the base handler, while left
            // clicks are not passed on.
            if (e.Button != MouseButtons.Left)
            {
                base.OnMouseDown(e);
                return;
            }
            if (expanderRectangle.Contains(e.Location))
            {
                DataGridTreeViewNode node = OwningNode;
                // Clicks on the glyph area of a childless node do nothing; the expander rectangle
                // is also empty for such nodes.
                if (node.HasChildren)
                {
                    if (node.IsExpanded)
                    {
                        node.Collapse();
                    }
                    else
                    {
                        node.Expand();
                    }
                }
            }
            else if (checkBoxRectangle.Contains(e.Location))
            {
                OwningNode.Checked = !OwningNode.Checked;
            }
        }

        /// <summary>
        /// Paints the data grid view cell.
        /// </summary>
        /// <param name="graphics">The graphics object to draw with.</param>
        /// <param name="clipBounds">The rectangle in which the cell should be drawn.</param>
        /// <param name="cellBounds">The rectangle the cell occupies, which is wider than the clip bounds when the cell value is wider than can fit.</param>
        /// <param name="rowIndex">The row index of the cell to paint.</param>
        /// <param name="cellState">The state of the cell expressed on how it should look like.</param>
        /// <param name="value">The value of the cell. This may be null.</param>
        /// <param name="formattedValue">The <see cref="T:System.String"/> representation of value. This may be null if the cell is not present in the grid.</param>
        /// <param name="errorText">The textual representation of any error associated with the cell. This may be null if the cell is not in error.</param>
        /// <param name="cellStyle">A <see cref="T:System.Windows.Forms.DataGridViewCellStyle"/> expressing cell-level style attributes in effect for the cell.</param>
        /// <param name="advancedBorderStyle">The style attributes for the borders of this cell.</param>
        /// <param name="paintParts">The <see cref="T:System.Windows.Forms.DataGridViewPaintParts"/> enumeration value describing which cell functionality should be painted apart from the <see cref="T:System.Windows.Forms.DataGridViewTextBoxCell"/> itself.</param>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {

            DataGridTreeViewNode node = OwningNode;

            // Rows that are not nodes get no painting at all, not even the base text.
            if (node == null)
            {
                return;
            }
            int padding = NeededLeftPadding(graphics);
            // The padding is rewritten only when it changes, since setting Style makes the cell
            // redraw (on Mono only through the explicit invalidation, made only when the stored
            // padding changes).
            if (padding != this.Style.Padding.Left)
            {
                int storedPadding = this.Style.Padding.Left;
                // With an image, the stored padding is padding plus InternalPadding, so it never
                // equals padding and the check above is true on every paint; the comparison below
                // then limits invalidation to real changes.
                this.Style.Padding = new Padding(padding + (GetImageWidth(node) > 0 ? InternalPadding : 0), this.Style.Padding.Top, this.Style.Padding.Right, this.Style.Padding.Bottom);
                if (this.Style.Padding.Left != storedPadding)
                {
                    this.DataGridView.InvalidateCell(this);
                }
            }

            // The base paint draws background, selection and text first; the tree parts are drawn
            // over the indent area afterwards.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, formattedValue, errorText, cellStyle, advancedBorderStyle, paintParts);

            Rectangle borderWidths = this.BorderWidths(advancedBorderStyle);
            // Left edge of the image, and right edge of the checkbox area: padding minus the image
            // width and cell border. Example: level 0, no checkbox or image, no border gives
            // cellBounds.X + 25.
            int graphicsX = cellBounds.X + padding - (borderWidths.Width + GetImageWidth(node));

            // With single borders, the grid rectangle is redrawn starting at graphicsX, so the
            // border frames only the image and text part, not the indent.
            if (node.DataGridView.CellBorderStyle == DataGridViewCellBorderStyle.Single)
            {

                using (Pen p = new Pen(node.DataGridTreeView.GridColor))
                {
                    p.DashStyle = DashStyle.Solid;
                    int gridWidth = cellBounds.Width + GetImageWidth(node) - padding;
                    graphics.DrawRectangle(p, graphicsX, cellBounds.Y - borderWidths.Height, gridWidth, cellBounds.Height);
                }
            }
            // Overpaints the indent area with the control background, so the base paint's
            // selection colour shows only from graphicsX rightwards.
            using (Brush b = new SolidBrush(node.DataGridView.BackgroundColor))
            {
                int nextRow = node.RowIndex;
                DataGridTreeViewNode nextNode = null;
                if (node.DataGridTreeView.Rows.Count > ++nextRow)
                {
                    nextNode = node.DataGridTreeView.GetNodeForRow(nextRow);
                }
                // An expanded parent, or a last sibling followed by a shallower row under single
                // borders, gets a two-part fill below; nextNode must then be non-null, since its
                // Level is read.
                if (node.HasChildren && node.IsExpanded || (node.IsLastSibling && nextNode != null && nextNode.Level < node.Level && node.DataGridView.CellBorderStyle == DataGridViewCellBorderStyle.Single))
                {
                    int lvlIndent = padding - (borderWidths.Width + GetImageWidth(node));
                    // Width of the part filled at full height. Example: expanded level 0 node, no
                    // checkbox or image, no border: lvlIndent 25, next row level 1, so 25 - 19 = 6
                    // px full height and the remaining 19 px are filled short of the bottom border
                    // height.
                    int bkgWidth = lvlIndent - Levelindent * nextNode.Level;
                    graphics.FillRectangle(b, cellBounds.X, cellBounds.Y, bkgWidth, cellBounds.Height);
                    // Leaves a strip of borderWidths.Height at the bottom unfilled, so whatever
                    // the base paint drew there stays visible under this part.
                    graphics.FillRectangle(b, cellBounds.X + bkgWidth, cellBounds.Y, lvlIndent - bkgWidth, cellBounds.Height - borderWidths.Height);
                }
                else
                {
                    graphics.FillRectangle(b, cellBounds.X, cellBounds.Y, padding - (borderWidths.Width + GetImageWidth(node)), cellBounds.Height);
                }
            }
            

            int level = node.Level;
            int currentX = cellBounds.X;
            if (!UseWin7ExplorerStyle || !RenderWithStyles)
            {
                if (node.DataGridTreeView.ShowLines)
                {
                    using (Pen p = new Pen(node.DataGridTreeView.LineColor))
                    {
                        p.DashStyle = DashStyle.Dot;
                        currentX = currentX + Treeindent;
                        DataGridTreeViewNode currentNode = node.Parent;
                        // Collects, from the nearest parent upward, whether each ancestor has
                        // later siblings; reversing puts the root ancestor first to match
                        // left-to-right drawing.
                        List<bool> linesContinue = new List<bool>();
                        while (currentNode != null)
                        {
                            linesContinue.Add(!currentNode.IsLastSibling);
                            currentNode = currentNode.Parent;
                        }
                        linesContinue.Reverse();
                        foreach (bool b in linesContinue)
                        {
                            if (b)
                            {
                                // A vertical line is drawn in an ancestor's column only when that
                                // ancestor has later siblings. Example: level 2 node whose root
                                // ancestor has later siblings and whose parent is last: the list
                                // is [true, false], one line at X + 13, and currentX ends at X +
                                // 42.
                                graphics.DrawLine(p, currentX + Treeindent + 5, cellBounds.Y, currentX + Treeindent + 5, cellBounds.Bottom);
                            }
                            currentX += Levelindent;
                        }
                        // Moves to the node's own connector column, which equals the glyph centre
                        // computed below (X + 51 in the level 2 example).
                        currentX += Treeindent + 5;
                        // The first root starts its vertical line at mid-height since nothing is
                        // above it; a lone root stops just past mid-height, a last sibling runs
                        // from the top to just past mid-height, and other nodes run full height.
                        if (node.IsFirstSibling && (level == 0))
                        {
                            int endHorizontalY = cellBounds.Bottom;
                            if (node.IsLastSibling)
                            {
                                endHorizontalY = cellBounds.Y + 1 + cellBounds.Height / 2;
                            }
                            graphics.DrawLine(p, currentX, cellBounds.Y + cellBounds.Height / 2, currentX, endHorizontalY);
                        }
                        else if (node.IsLastSibling)
                        {
                            graphics.DrawLine(p, currentX, cellBounds.Y, currentX, cellBounds.Y + 1 + cellBounds.Height / 2);
                        }
                        else
                        {
                            graphics.DrawLine(p, currentX, cellBounds.Y, currentX, cellBounds.Bottom);
                        }
                        // Short horizontal stub from the connector column towards the node's
                        // content, at mid-height.
                        graphics.DrawLine(p, currentX + 2, cellBounds.Y + cellBounds.Height / 2, currentX + Treeindent + 5, cellBounds.Y + cellBounds.Height / 2);
                    }
                }
            }

            if (node.HasChildren)
            {
                // Glyph centre X: margin, one Levelindent per level, then Treeindent + 5, the same
                // column as the connector line.
                int plusminussquareX = cellBounds.X + Treeindent + Levelindent * level + Treeindent + 5;

                if (RenderWithStyles)
                {
                    int rectangleCenterY = cellBounds.Y + cellBounds.Height / 2;
                    int drawboxHeight = UseWin7ExplorerStyle ? 20 : 10;
                    int drawboxWidth = UseWin7ExplorerStyle ? 20 : 10;
                    if (node.IsExpanded)
                    {
                        // The box is offset by half its size minus one, so the 20 or 10 px glyph
                        // sits around the centre point.
                        MinusRenderer.DrawBackground(graphics, new Rectangle(plusminussquareX - (drawboxWidth / 2 - 1), rectangleCenterY - (drawboxHeight / 2 - 1), drawboxWidth, drawboxHeight));
                    }
                    else
                    {
                        PlusRenderer.DrawBackground(graphics, new Rectangle(plusminussquareX - (drawboxWidth / 2 - 1), rectangleCenterY - (drawboxHeight / 2 - 1), drawboxWidth, drawboxHeight));
                    }
                }
                else
                {
                    int plusminussquareY = cellBounds.Y + cellBounds.Height / 2 - Treeindent;
                    Rectangle plusminusrectangle = new Rectangle(plusminussquareX - Treeindent, plusminussquareY, 2 * Treeindent, 2 * Treeindent);
                    // Hand-drawn fallback: an 8x8 box with a horizontal bar, plus a vertical bar
                    // when collapsed to form a plus sign.
                    graphics.FillRectangle(SystemBrushes.Window, plusminusrectangle);
                    graphics.DrawRectangle(SystemPens.ControlDarkDark, plusminusrectangle);
                    graphics.DrawLine(SystemPens.ControlDarkDark, plusminusrectangle.X + 2, plusminusrectangle.Y + Treeindent, plusminusrectangle.Right - 2, plusminusrectangle.Y + Treeindent);
                    if (!node.IsExpanded)
                    {
                        graphics.DrawLine(SystemPens.ControlDarkDark, plusminussquareX, plusminusrectangle.Y + 2, plusminussquareX, plusminusrectangle.Bottom - 2);
                    }
                }
                if (expanderRectangle.X != plusminussquareX - Treeindent - cellBounds.X)
                {
                    // Hit area starts 4 px left of the glyph centre, is 10 px wide and spans the
                    // full row height; it is rebuilt only when its X changes.
                    expanderRectangle = new Rectangle(plusminussquareX - Treeindent - cellBounds.X, 0, 10, cellBounds.Height);
                }
            }
            else
            {
                // Cleared for childless nodes so a later click at the old position cannot toggle.
                expanderRectangle = Rectangle.Empty;
            }

            if (node.DataGridTreeView.CheckBoxes && node.ShowCheckBox)
            {
                Size checkboxSize = CheckBoxRenderer.GetGlyphSize(graphics, CheckBoxState.CheckedNormal);
                // Placed at graphicsX minus the checkbox width (which includes the trailing gap)
                // and vertically centred in the row.
                Point cbp = new Point(graphicsX - GetCheckboxWidth(node, graphics), (cellBounds.Height / 2 - checkboxSize.Height / 2) + cellBounds.Y);
                CheckBoxState cbs;
                // Only the normal checked and unchecked states are drawn; there is no hot, pressed
                // or mixed state.
                if (node.Checked)
                {
                    cbs = CheckBoxState.CheckedNormal;
                }
                else
                {
                    cbs = CheckBoxState.UncheckedNormal;
                }
                CheckBoxRenderer.DrawCheckBox(graphics, cbp, cbs);

                if (checkBoxRectangle.X != cbp.X - cellBounds.X)
                {
                    // Cell-relative hit area spanning the glyph width and full row height, rebuilt
                    // only when its X changes.
                    checkBoxRectangle = new Rectangle(cbp.X - cellBounds.X, 0, checkboxSize.Width, cellBounds.Height);
                }
            }

            Image img = node.Image;
            if ((img == null) && (node.ImageIndex > -1) && (node.DataGridTreeView.ImageList != null))
            {
                img = node.DataGridTreeView.ImageList.Images[node.ImageIndex];
            }
            if (img != null)
            {
                int imgHeight = img.Height;
                int imgWidth = img.Width;
                // Images taller than the row are drawn at row height, with the width taken from
                // GetImageWidth's proportional scaling; others keep their own size and are
                // vertically centred.
                if (img.Height > cellBounds.Height)
                {
                    imgHeight = cellBounds.Height;
                    imgWidth = GetImageWidth(node);
                }
                graphics.DrawImage(img, graphicsX + InternalPadding, cellBounds.Y + (cellBounds.Height - imgHeight) / 2, imgWidth, imgHeight);
            }
        }

        #endregion
    }
}
