/*
 * Tests the reconciliation grid model, where rows hold cells and picking a column in a row selects
 * that cell in the row and its sub-rows, skipping cells that are not selectable. Row builds a row
 * whose two cells hold "<text> A" and "<text> B", and the caller chooses whether the second cell
 * is selectable. The tests cover flattening of the tree, column selection, change notification and
 * preselection.
 */
using System.Collections.Generic;
using System.Linq;
using torneTec.Common.Types.PropertiesReconciliation.Model;
using Xunit;

namespace torneTec.Tests.WpfModels
{
    public class ReconciliationModelTests
    {
        /// <summary>
        /// Sub-rows become children of the new row, so nesting calls builds a tree.
        /// </summary>
        private static RowModel Row(string text, bool secondSelectable, params RowModel[] subRows)
        {
            return new RowModel(text, new[] { new CellModel(text + " A"), new CellModel(text + " B", secondSelectable) }, subRows);
        }

        [Fact]
        public void HeaderClickSelectsTheColumnInEveryShownRow()
        {
            RowModel grandChild = Row("Depth", true);
            RowModel child = Row("Width", false, grandChild);
            RowModel root = Row("Size", true, child);
            RowModel other = Row("Color", true);
            GridModel model = new GridModel(new[] { "A", "B" }, new[] { root, other }, true);

            // GridModel lists the rows depth first, each parent before its sub-rows.
            Assert.Equal(new[] { root, child, grandChild, other }, model.RootNode);
            // ToString indents four spaces per level of depth.
            Assert.Equal(new[] { "Size", "    Width", "        Depth", "Color" }, model.RootNode.Select(r => r.ToString()));

            foreach (RowModel row in model.RootNode)
            {
                row.SelectCellInTree(0);
            }

            // Selecting column 1 after column 0 moves every row to its B cell except Width, whose
            // B cell is not selectable and so keeps A.
            foreach (RowModel row in model.RootNode)
            {
                row.SelectCellInTree(1);
            }

            Assert.Equal(new object[] { "Size B", "Width A", "Depth B", "Color B" }, model.RootNode.Select(r => r.SelectedValue));
            Assert.False(child.Cells[1].Selected);
            // Each row ends with exactly one selected cell.
            Assert.All(model.RootNode, r => Assert.Single(r.Cells, c => c.Selected));
        }

        [Fact]
        public void SelectingACellChangesTheRowAndItsSubRowsOnlyAndNotifies()
        {
            RowModel child = Row("Width", true);
            RowModel root = Row("Size", true, child);
            root.SelectCellInTree(0);
            Assert.Equal("Width A", child.SelectedValue);
            List<string> changes = new List<string>();
            root.PropertyChanged += (s, e) => changes.Add("root." + e.PropertyName);
            child.PropertyChanged += (s, e) => changes.Add("child." + e.PropertyName);
            child.Cells[0].PropertyChanged += (s, e) => changes.Add("child0." + e.PropertyName);
            child.Cells[1].PropertyChanged += (s, e) => changes.Add("child1." + e.PropertyName);

            // Selecting on the child leaves the parent's selection alone.
            child.SelectCellInTree(1);

            Assert.Equal("Size A", root.SelectedValue);
            Assert.Equal("Width B", child.SelectedValue);
            Assert.False(child.Cells[0].Selected);
            // The old cell clears first, then the new one is set, then the row reports its new
            // value.
            Assert.Equal(new[] { "child0.Selected", "child1.Selected", "child.SelectedValue" }, changes);

            changes.Clear();
            child.SelectCellInTree(1);
            // Selecting the cell that is already selected raises no notifications.
            Assert.Empty(changes);
        }

        [Fact]
        public void PreselectionHighlightsSelectableCellsInTreeAndClearsThem()
        {
            RowModel child = Row("Width", false);
            RowModel root = Row("Size", true, child);
            List<string> changes = new List<string>();
            root.Cells[1].PropertyChanged += (s, e) => changes.Add(e.PropertyName);

            // Preselection marks the column's selectable cells in the row and its sub-rows;
            // Width's B cell is not selectable, so it stays unmarked.
            root.PreselectCellInTree(1, true);

            Assert.True(root.Cells[1].Preselected);
            Assert.False(child.Cells[1].Preselected);
            Assert.False(root.Cells[0].Preselected);
            // Only the Preselected property is reported.
            Assert.Equal(new[] { "Preselected" }, changes);

            child.Cells[1].Selectable = true;
            // Once the child's cell becomes selectable, the same call reaches it.
            root.PreselectCellInTree(1, true);
            Assert.True(child.Cells[1].Preselected);

            root.PreselectCellInTree(1, false);

            Assert.False(root.Cells[1].Preselected);
            Assert.False(child.Cells[1].Preselected);
            // Preselection does not select: the root still has no selected value.
            Assert.Null(root.SelectedValue);
        }
    }
}
