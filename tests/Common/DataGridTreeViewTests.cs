/*
 * Drives a tree grid hosted in a form through its node API, key handling, glyph clicks,
 * before/after events, check modes and painting. Each test builds the grid with CreateGrid, adds
 * nested nodes and reads back the first cell of every visible row as a comma-joined string through
 * VisibleRows. Key and mouse input reach the grid by reflection on the protected OnKeyDown and
 * OnMouseDown handlers, not through the window system.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using torneTec.Common.Types.DataGridTreeView;
using Xunit;

namespace torneTec.Tests.Common
{
    public class DataGridTreeViewTests
    {
        /// <summary>
        /// Builds a checkbox-enabled grid with the tree column "Name" first and a plain "Value"
        /// column, sized inside a 400 by 300 form. Node text lands in Cells[0], which VisibleRows
        /// and SendKey read.
        /// </summary>
        private static DataGridTreeView CreateGrid(Form form)
        {
            var grid = new DataGridTreeView { Dock = DockStyle.Fill, CheckBoxes = true };
            grid.Columns.Add(new DataGridTreeViewColumn { Name = "Name", Width = 200 });
            grid.Columns.Add("Value", "Value");
            form.Controls.Add(grid);
            form.Size = new Size(400, 300);
            return grid;
        }

        private static string VisibleRows(DataGridTreeView grid)
        {
            // Collapsed descendants and hidden nodes are rows with Visible false, so this gives
            // what a user sees. For example, with a collapsed the result is "first,a,b".
            return string.Join(",", grid.Rows.Cast<DataGridViewRow>().Where(r => r.Visible).Select(r => r.Cells[0].Value));
        }

        private static void SendKey(DataGridTreeView grid, DataGridTreeViewNode node, Keys key)
        {
            // Setting CurrentCell first makes the node the current row, which the CurrentNode
            // check after Left relies on. DataGridViewCell.OnKeyDown is protected and takes the
            // event plus the row index, so it is invoked by reflection.
            grid.CurrentCell = node.Cells[0];
            typeof(DataGridViewCell).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(node.Cells[0], new object[] { new KeyEventArgs(key), node.Index });
        }

        [Fact]
        public void NodesAreRowsThatExpandAndCollapseWithTheirChildren()
        {
            using (var form = new Form())
            {
                var grid = CreateGrid(form);
                form.Show();
                var a = grid.Nodes.Add("a", "1");
                var a1 = a.Nodes.Add("a1", "2");
                a1.Nodes.Add("a11", "3");
                var b = grid.Nodes.Add("b", "4");
                // Insert(0, ...) puts "first" before a and "a0" before a1, so creation order and
                // display order differ.
                grid.Nodes.Insert(0, "first");
                a.Nodes.Insert(0, "a0");
                Assert.Equal("first,a,b", VisibleRows(grid));

                a.Expand();
                Assert.Equal("first,a,a0,a1,b", VisibleRows(grid));
                grid.ExpandAll();
                Assert.Equal("first,a,a0,a1,a11,b", VisibleRows(grid));
                // Row 4 is a11 in "first,a,a0,a1,a11". Its Level is 2, one more than a1, which is
                // one more than a.
                Assert.Equal(2, grid.GetNodeForRow(4).Level);

                a.Collapse();
                Assert.Equal("first,a,b", VisibleRows(grid));
                // a11 shows again at once: a1 kept the expanded state ExpandAll gave it while its
                // parent was collapsed.
                a.Expand();
                Assert.Equal("first,a,a0,a1,a11,b", VisibleRows(grid));
                grid.CollapseAll();
                Assert.Equal("first,a,b", VisibleRows(grid));
                // After CollapseAll, expanding a shows only its direct children, so CollapseAll
                // also cleared a1's expanded state.
                a.Expand();
                Assert.Equal("first,a,a0,a1,b", VisibleRows(grid));

                Assert.True(grid.Nodes.Remove(a));
                // This counts all rows, visible or not, so removing a took its rows a0, a1 and a11
                // out of the grid too.
                Assert.Equal("first,b", string.Join(",", grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[0].Value)));
                Assert.True(b.IsLastSibling);
                grid.Nodes.Clear();
                Assert.Equal(0, grid.RowCount);

                var c = grid.Nodes.Add("c");
                c.Nodes.Add("c1");
                c.Expand();
                // d is inserted at top-level index 1, after c. Its row still follows c's whole
                // subtree, so c2, inserted later, sits between c1 and d.
                grid.Nodes.Insert(1, "d");
                c.Nodes.Insert(1, "c2");
                Assert.Equal("c,c1,c2,d", VisibleRows(grid));
                // Hiding a parent also hides its expanded children, and showing it again brings
                // them back.
                c.Visible = false;
                Assert.Equal("d", VisibleRows(grid));
                c.Visible = true;
                Assert.Equal("c,c1,c2,d", VisibleRows(grid));
            }
        }

        [Fact]
        public void KeysAndGlyphClickExpandCollapseAndCheck()
        {
            using (var form = new Form())
            {
                var grid = CreateGrid(form);
                form.Show();
                var a = grid.Nodes.Add("a");
                var a1 = a.Nodes.Add("a1");
                a1.Nodes.Add("a11");
                grid.Nodes.Add("b");
                Application.DoEvents();

                // Right on a collapsed node expands one level. Left on a child moves the current
                // node to its parent without collapsing anything, and Left on the expanded parent
                // then collapses it.
                SendKey(grid, a, Keys.Right);
                Assert.Equal("a,a1,b", VisibleRows(grid));
                SendKey(grid, a1, Keys.Left);
                Assert.Same(a, grid.CurrentNode);
                SendKey(grid, a, Keys.Left);
                Assert.Equal("a,b", VisibleRows(grid));
                // Unlike Right, Multiply expands the whole subtree, a11 included. Space toggles
                // the check box of the current node.
                SendKey(grid, a, Keys.Multiply);
                Assert.Equal("a,a1,a11,b", VisibleRows(grid));
                SendKey(grid, a, Keys.Space);
                Assert.True(a.Checked);

                // After a second Multiply, a and a1 are both collapsed, as the assertions after
                // the glyph click show. Refresh and DoEvents bring the cell's display rectangle up
                // to date.
                SendKey(grid, a, Keys.Multiply);
                grid.Refresh();
                Application.DoEvents();
                Rectangle cell = grid.GetCellDisplayRectangle(0, a.Index, false);
                // 19 / 2 is integer division (9), so x lies 17 pixels right of the cell's left
                // edge, at the cell's vertical middle. The asserts expect that point to be the
                // expand glyph.
                int x = cell.Left + 4 + 19 / 2 + 4;
                var glyphClick = new MouseEventArgs(MouseButtons.Left, 1, x, cell.Top + cell.Height / 2, 0);
                // Control.OnMouseDown is protected, so the press is raised by reflection on the
                // grid itself.
                typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { glyphClick });
                Assert.True(a.IsExpanded);
                Assert.Equal("a,a1,b", VisibleRows(grid));
            }
        }

        [Fact]
        public void BeforeEventsCancelAndAfterEventsFollow()
        {
            using (var form = new Form())
            {
                var grid = CreateGrid(form);
                form.Show();
                var a = grid.Nodes.Add("a");
                a.Nodes.Add("a1");
                string log = "";
                // BeforeExpand always cancels, so AfterExpand never logs. cancelCheck lets the
                // first check be refused and the second accepted.
                grid.BeforeExpand += (s, e) => { log += "BE;"; e.Cancel = true; };
                grid.AfterExpand += (s, e) => log += "AE;";
                bool cancelCheck = true;
                grid.BeforeCheck += (s, e) => { log += "BC;"; e.Cancel = cancelCheck; };
                grid.AfterCheck += (s, e) => log += "AC " + e.Node.Cells[0].Value + ";";
                grid.BeforeCollapse += (s, e) => log += "BCo;";
                grid.AfterCollapse += (s, e) => log += "ACo;";

                a.Expand();
                Assert.False(a.IsExpanded);
                a.Checked = true;
                Assert.False(a.Checked);
                cancelCheck = false;
                a.Checked = true;
                Assert.True(a.Checked);
                a.Collapse();
                // One "BC" is logged per Checked assignment, "AC" follows only the accepted one,
                // and no "AE" appears because the expand was cancelled.
                Assert.Equal("BE;BC;BC;AC a;BCo;ACo;", log);
            }
        }

        [Fact]
        public void CheckModesDecideHowManyNodesStayChecked()
        {
            using (var form = new Form())
            {
                var grid = CreateGrid(form);
                // The form is never shown here: check modes act on the node tree alone.
                var a = grid.Nodes.Add("a");
                var b = grid.Nodes.Add("b");
                var a1 = a.Nodes.Add("a1");
                var a2 = a.Nodes.Add("a2");

                // In the default mode any number of nodes stay checked. CheckedNode returns a once
                // it is the only one left.
                a.Checked = true;
                b.Checked = true;
                Assert.Equal(new[] { a, b }, grid.CheckedNodes);
                b.Checked = false;
                Assert.Same(a, grid.CheckedNode);

                // In TreeSingleSelection, checking a1 unchecks a anywhere in the tree. Unchecking
                // the only checked node is refused, so a1 stays checked.
                grid.CheckMode = DataGridTreeViewCheckMode.TreeSingleSelection;
                a1.Checked = true;
                Assert.False(a.Checked);
                Assert.Equal(new[] { a1 }, grid.CheckedNodes);
                a1.Checked = false;
                Assert.True(a1.Checked);

                // With a set to NodeSingleSelection, only a's children exclude each other, so a2
                // unchecks a1. b and a lie outside that set and add to the list, which keeps the
                // order in which nodes were checked: a2, b, a.
                grid.CheckMode = DataGridTreeViewCheckMode.NodeCustomSelection;
                a.CustomCheckMode = DataGridTreeViewNodeCustomCheckMode.NodeSingleSelection;
                a2.Checked = true;
                Assert.False(a1.Checked);
                Assert.Equal(new[] { a2 }, grid.CheckedNodes);
                b.Checked = true;
                a.Checked = true;
                Assert.Equal(new[] { a2, b, a }, grid.CheckedNodes);

                // With its check box hidden, a2 ignores the uncheck, yet removing it still drops
                // it from CheckedNodes.
                a2.ShowCheckBox = false;
                a2.Checked = false;
                Assert.True(a2.Checked);
                Assert.True(a.Nodes.Remove(a2));
                Assert.Equal(new[] { b, a }, grid.CheckedNodes);
            }
        }

        [Fact]
        public void GridWithImagesComesToRestAfterPainting()
        {
            using (var form = new Form())
            using (var images = new ImageList())
            {
                var grid = CreateGrid(form);
                // The 16x16 list image fits a row. The 16x64 red bitmap set on b is taller than
                // any row.
                images.Images.Add(new Bitmap(16, 16));
                grid.ImageList = images;
                grid.Nodes.Add("a").Nodes.Add("a1");
                var tall = new Bitmap(16, 64);
                using (var g = Graphics.FromImage(tall))
                {
                    g.Clear(Color.Red);
                }
                var b = grid.Nodes.Add("b");
                b.Image = tall;
                form.Show();
                grid.Refresh();

                // A second paint of the same nodes must ask for no further one.
                int invalidations = 0;
                // The handler is attached only after the first Refresh, so only invalidations
                // raised by DrawToBitmap count.
                grid.Invalidated += (s, e) => invalidations++;
                var shot = new Bitmap(grid.Width, grid.Height);
                grid.DrawToBitmap(shot, grid.ClientRectangle);
                Assert.Equal(0, invalidations);

                // An image taller than its row is drawn at the row's height, within the row.
                Rectangle row = grid.GetCellDisplayRectangle(0, ((DataGridViewRow)b).Index, false);
                Assert.Contains(Enumerable.Range(row.Left, row.Width), x => shot.GetPixel(x, row.Top + 2).ToArgb() == Color.Red.ToArgb());
            }
        }
    }
}
