/*
 * Drives a tree control in a shown form with real pointer and key input sent through the xdotool
 * command. It checks row layout, hit tests, selection, focus, change events, scrolling, delayed
 * layout and the UI Automation providers. xUnit builds a fresh instance per test, so each test
 * starts from the tree Alpha(A1, A2(A2a)), Beta, Gamma(G1) set up in the constructor, and Dispose
 * closes the form afterwards. Input goes through the window system, so each Xdo call and most
 * model changes are followed by Pump. Pump runs the message loop for a fixed time so the control
 * has handled them before the assertions read its state.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Automation.Provider;
using System.Windows.Forms;
using Xunit;

namespace torneTec.Tests.TreeView
{
    using torneTec.Common.Types.TreeView;

    /// <summary>A tree of text items in a shown form, driven by real mouse and key input through xdotool.</summary>
    public class TreeViewTests : IDisposable
    {
        /// <summary>
        /// Property id handed to GetPropertyValue. The provider test expects the item texts back
        /// from it.
        /// </summary>
        private const int NameProperty = 30005;

        /// <summary>Opens the tree's hit test to the tests.</summary>
        private class TestTree : torneTec.Common.Types.TreeView.TreeView
        {
            public TreeViewHitTestInfo Hit(int x, int y) => this.HitTest(x, y);
        }

        /// <summary>
        /// A manual start position at the origin gives the form a known screen location. Tests
        /// treat point 100,140 in the tree, which is 200 by 150 at 40,30, as empty space below the
        /// rows.
        /// </summary>
        private readonly Form form = new Form { StartPosition = FormStartPosition.Manual, Location = Point.Empty, ClientSize = new Size(320, 220) };
        private readonly TestTree tree = new TestTree { Location = new Point(40, 30), Size = new Size(200, 150) };
        private readonly TextTreeViewItem alpha = Item("Alpha"), a1 = Item("A1"), a2 = Item("A2"), a2a = Item("A2a");
        private readonly TextTreeViewItem beta = Item("Beta"), gamma = Item("Gamma"), g1 = Item("G1");

        /// <summary>
        /// The tree is filled before the form is shown, then the loop runs 300 ms so the first
        /// layout and paint are done before any bounds are read.
        /// </summary>
        public TreeViewTests()
        {
            alpha.Items.Add(a1);
            alpha.Items.Add(a2);
            a2.Items.Add(a2a);
            gamma.Items.Add(g1);
            tree.Items.Add(alpha);
            tree.Items.Add(beta);
            tree.Items.Add(gamma);
            form.Controls.Add(tree);
            form.Show();
            Pump(300);
        }

        public void Dispose() => form.Dispose();

        /// <summary>
        /// Every row has this height, so positions and the scroll height are checked as multiples
        /// of it.
        /// </summary>
        private int Row => tree.ItemHeight;

        /// <summary>
        /// Names joins items through their string form, and the assertions compare that with the
        /// texts given here.
        /// </summary>
        private static TextTreeViewItem Item(string text) => new TextTreeViewItem(text) { ToolTipText = text + " tip" };

        private static void Pump(int milliseconds = 150)
        {
            // Runs by elapsed time rather than message count, since xdotool input and delayed
            // layout arrive at their own pace.
            var until = DateTime.Now.AddMilliseconds(milliseconds);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
            }
        }

        /// <summary>Runs the action on a worker thread, as a UI Automation client calls a provider, while the form's thread pumps.</summary>
        private static void OnWorkerThread(Action action)
        {
            // The loop keeps the form's thread handling messages until the worker finishes. The
            // provider test shows the selection handlers run on this thread, so without the loop
            // the worker would wait on it. Wait then rethrows any exception from the action.
            Task worker = Task.Run(action);
            while (!worker.IsCompleted)
            {
                Application.DoEvents();
            }

            worker.Wait();
        }

        private static void Xdo(string arguments)
        {
            // Waits for the xdotool process to exit, then pumps so the form can handle the input
            // before the next step.
            Process.Start(new ProcessStartInfo("xdotool", arguments) { UseShellExecute = false }).WaitForExit();
            Pump();
        }

        /// <summary>Clicks at a point in the tree's client coordinates, holding the given modifier key.</summary>
        private void ClickAt(Point client, string modifier = null)
        {
            // xdotool works in screen coordinates. The modifier is pressed and released in
            // separate runs around the click, so the click happens while it is held down.
            Point screen = tree.PointToScreen(client);
            if (modifier != null)
            {
                Xdo("keydown " + modifier);
            }

            Xdo($"mousemove {screen.X} {screen.Y} click 1");
            if (modifier != null)
            {
                Xdo("keyup " + modifier);
            }
        }

        /// <summary>
        /// Clicks 3 pixels into the item's bounds at mid-row, inside the item rather than on its
        /// glyph.
        /// </summary>
        private void Click(TreeViewItem item, string modifier = null) => ClickAt(new Point(item.Bounds.X + 3, item.Bounds.Y + Row / 2), modifier);

        /// <summary>
        /// 7 pixels into BoundsWithGlyph lands on the expand glyph, which lies left of Bounds.
        /// </summary>
        private void ClickGlyph(TreeViewItem item) => ClickAt(new Point(item.BoundsWithGlyph.X + 7, item.Bounds.Y + Row / 2));

        private static string Names(IEnumerable<TreeViewItem> items) => string.Join(",", items);

        /// <summary>Checks that the given items, and only they, are the rows from the top, indented by level.</summary>
        private void AssertRows(string expected)
        {
            var rows = new List<TreeViewItem>();
            // Walks NextVisibleItem from the first root item, so children of collapsed items are
            // skipped.
            for (TreeViewItem item = tree.Items[0]; item != null; item = item.NextVisibleItem)
            {
                rows.Add(item);
            }

            Assert.Equal(expected, Names(rows));
            for (int i = 0; i < rows.Count; i++)
            {
                // Row i starts at y = i * Row, and each extra indent level moves it one
                // IndentWidth right, with a root item already indented one step. A hit test one
                // pixel inside must find the same item, and PrevVisibleItem must be the row above,
                // or null for the top row.
                Assert.Equal(new Point((rows[i].IndentLevel + 1) * tree.IndentWidth, i * Row), rows[i].Bounds.Location);
                Assert.Same(rows[i], tree.Hit(rows[i].Bounds.X + 1, i * Row + 1).HitItem);
                Assert.Same(i == 0 ? null : rows[i - 1], rows[i].PrevVisibleItem);
            }

            // The scrollable height is exactly the number of visible rows times Row.
            Assert.Equal(rows.Count * Row, tree.AutoScrollMinSize.Height);
        }

        [Fact]
        public void RowsAndHitTestsFollowExpandAndCollapse()
        {
            AssertRows("Alpha,Beta,Gamma");

            // A glyph click expands without selecting anything, hence the empty selection.
            ClickGlyph(alpha);
            AssertRows("Alpha,A1,A2,Beta,Gamma");
            Assert.Empty(tree.Selection);
            // A2 has a child, so its glyph area is PlusMinus. A1 has none, so the same spot is
            // None. Points just right of an item's text or below the last row are None too.
            Assert.Equal(TreeViewHitTestLocations.PlusMinus, tree.Hit(a2.BoundsWithGlyph.X + 2, a2.Bounds.Y + 2).Location);
            Assert.Equal(TreeViewHitTestLocations.Item, tree.Hit(a2.Bounds.Right - 1, a2.Bounds.Y + 2).Location);
            Assert.Equal(TreeViewHitTestLocations.None, tree.Hit(a1.BoundsWithGlyph.X + 2, a1.Bounds.Y + 2).Location);
            Assert.Equal(TreeViewHitTestLocations.None, tree.Hit(beta.Bounds.Right + 1, beta.Bounds.Y + 2).Location);
            Assert.Equal(TreeViewHitTestLocations.None, tree.Hit(gamma.Bounds.X + 1, gamma.Bounds.Bottom + 1).Location);

            tree.ExpandAll();
            Pump();
            AssertRows("Alpha,A1,A2,A2a,Beta,Gamma,G1");
            // With everything expanded, Alpha with its descendants spans four rows (Alpha, A1, A2,
            // A2a) from the top-left corner.
            Assert.Equal(new Rectangle(0, 0, alpha.BoundsWithChild.Width, 4 * Row), alpha.BoundsWithChild);

            // Leaves the root items expanded but not A2, so A2a is hidden while G1 still shows.
            tree.ExpandToLevel(1);
            Pump();
            AssertRows("Alpha,A1,A2,Beta,Gamma,G1");

            tree.CollapseAll();
            Pump();
            AssertRows("Alpha,Beta,Gamma");

            // With Gamma focused, Right expands it and Left collapses it again.
            Click(gamma);
            Xdo("key Right");
            AssertRows("Alpha,Beta,Gamma,G1");
            Xdo("key Left");
            AssertRows("Alpha,Beta,Gamma");
            Click(alpha);
            // The keypad multiply key expands Alpha's whole subtree, A2a included. One glyph click
            // then collapses Alpha and hides all of it.
            Xdo("key KP_Multiply");
            AssertRows("Alpha,A1,A2,A2a,Beta,Gamma");
            ClickGlyph(alpha);
            AssertRows("Alpha,Beta,Gamma");
        }

        [Fact]
        public void ClickAndCtrlClickSelectAndTheSelectionKeepsTreeOrder()
        {
            var changes = new List<string>();
            // Each entry records Gamma's selection state and focus after one change.
            gamma.SelectionStateChanged += (sender, e) => changes.Add($"{e.IsSelected}/{e.Focused}");

            Click(gamma);
            Assert.Equal("Gamma", Names(tree.Selection));
            Assert.Same(gamma, tree.FocusedItem);

            Click(alpha, "ctrl");
            Assert.Equal("Alpha,Gamma", Names(tree.Selection));
            Assert.Same(alpha, tree.FocusedItem);

            Click(gamma, "ctrl");
            Assert.Equal("Alpha", Names(tree.Selection));

            ClickAt(new Point(100, 140));
            Assert.Empty(tree.Selection);
            Assert.Null(tree.FocusedItem);
            // A click on Gamma selects it and then focuses it (True/False, True/True). A
            // ctrl-click on Alpha moves focus away (True/False). A ctrl-click on Gamma refocuses
            // it (True/True) and then deselects it (False/True). A click on empty space drops its
            // focus (False/False).
            Assert.Equal(new[] { "True/False", "True/True", "True/False", "True/True", "False/True", "False/False" }, changes);
        }

        [Theory]
        [InlineData(SelectionMode.OnlyVisible, "Alpha,A1,A2,Beta,Gamma")]
        [InlineData(SelectionMode.All, "Alpha,A1,A2,A2a,Beta,Gamma")]
        [InlineData(SelectionMode.OnlySameIndentLevel, "Alpha,Beta,Gamma")]
        public void ShiftClickSelectsTheRangeOfTheSelectionMode(SelectionMode mode, string expected)
        {
            // The range from Gamma to Alpha depends on the mode: OnlyVisible takes the shown rows
            // between them, All also takes the hidden A2a, and OnlySameIndentLevel takes only the
            // root items.
            tree.SelectionMode = mode;
            alpha.Expand();
            Pump();

            Click(gamma);
            Click(alpha, "shift");

            Assert.Equal(expected, Names(tree.Selection));
            // The shift-click moves focus to Alpha, while Gamma stays the other end of the range.
            Assert.Same(alpha, tree.FocusedItem);
        }

        [Fact]
        public void KeysMoveFocusAndSelection()
        {
            alpha.Expand();
            // A click on empty space clears selection and focus, so the first Down selects the top
            // row.
            ClickAt(new Point(100, 140));

            Xdo("key Down");
            Assert.Equal("Alpha", Names(tree.Selection));
            Xdo("key Down");
            Assert.Equal("A1", Names(tree.Selection));

            // Ctrl+Down moves focus without changing the selection. Space then toggles the focused
            // item into or out of it.
            Xdo("key ctrl+Down");
            Assert.Same(a2, tree.FocusedItem);
            Assert.Equal("A1", Names(tree.Selection));
            Xdo("key space");
            Assert.Equal("A1,A2", Names(tree.Selection));
            Xdo("key space");
            Assert.Equal("A1", Names(tree.Selection));

            // The shift range starts at A2, where focus was when shift began, so A1 drops out. The
            // range then follows focus downward and shrinks again on shift+Up.
            Xdo("key shift+Down");
            Xdo("key shift+Down");
            Assert.Equal("A2,Beta,Gamma", Names(tree.Selection));
            Xdo("key shift+Up");
            Assert.Equal("A2,Beta", Names(tree.Selection));
            Assert.Same(beta, tree.FocusedItem);
            Assert.True(beta.Focused);
            Assert.False(gamma.Focused);

            // Beta is the fourth row, so three presses of Up reach Alpha and the other two stay on
            // it. Each plain move selects only the focused item and resets the anchor, so
            // shift+Down then gives Alpha,A1.
            Xdo("key Up Up Up Up Up");
            Assert.Equal("Alpha", Names(tree.Selection));
            Xdo("key shift+Down");
            Assert.Equal("Alpha,A1", Names(tree.Selection));
        }

        [Fact]
        public void FocusedItemGetsItsFocusBackWhenTheTreeRegainsFocus()
        {
            // The button beside the tree takes the focus away from it.
            var button = new Button { Location = new Point(250, 30) };
            form.Controls.Add(button);
            Click(gamma);
            Point onButton = button.PointToScreen(new Point(5, 5));
            Xdo($"mousemove {onButton.X} {onButton.Y} click 1");
            Assert.True(button.Focused);
            Assert.False(gamma.Focused);

            // A ctrl-click on empty space gives the tree focus without clearing its focused item,
            // which a plain click there would do. Gamma then reports Focused again.
            ClickAt(new Point(100, 140), "ctrl");
            Assert.Same(gamma, tree.FocusedItem);
            Assert.True(gamma.Focused);
        }

        [Fact]
        public void ItemChangesRaiseTreeChangedAndMoveTheRows()
        {
            var events = new List<string>();
            // Logs the action, the items and the larger starting index, since adds and removes set
            // only one side. A reset carries neither list nor index, which gives "Reset  -1" with
            // an empty name list.
            tree.TreeChanged += (sender, e) => events.Add($"{e.Action} {Names((e.NewItems ?? e.OldItems ?? new object[0]).Cast<TreeViewItem>())} {Math.Max(e.NewStartingIndex, e.OldStartingIndex)}");
            var delta = Item("Delta");
            var b1 = Item("B1");

            tree.Items.Insert(1, delta);
            // B1 reports index 0, its position in Beta's own item list.
            beta.Items.Add(b1);
            beta.Expand();
            Pump();
            AssertRows("Alpha,Delta,Beta,B1,Gamma");
            Assert.Same(beta, b1.Parent);
            Assert.Same(tree, b1.OwningTree);

            Assert.True(tree.Items.Remove(delta));
            Pump();
            AssertRows("Alpha,Beta,B1,Gamma");
            Assert.Null(delta.OwningTree);

            Click(beta);
            // Clear raises one Reset rather than a Remove per item, and it also clears the focused
            // item.
            tree.Clear();
            Pump();
            Assert.Null(tree.FocusedItem);
            Assert.Equal(0, tree.Items.Count);
            Assert.Equal(0, tree.AutoScrollMinSize.Height);
            Assert.Equal(new[] { "Add Delta 1", "Add B1 0", "Remove Delta 1", "Reset  -1" }, events);
        }

        [Fact]
        public void ScrollToFocusedItemBringsTheRowIntoView()
        {
            // BeginUpdate and EndUpdate wrap the 20 additions. Afterwards the rows reach past the
            // tree's client height.
            tree.BeginUpdate();
            for (int i = 0; i < 20; i++)
            {
                tree.Items.Add(Item("Item " + i));
            }

            tree.EndUpdate();
            Pump();
            // The first row whose bottom passes the client height is only partly visible, as the
            // next assert confirms.
            TreeViewItem cut = tree.Items.First(item => item.Bounds.Bottom > tree.ClientSize.Height);
            Assert.True(cut.Bounds.Y < tree.ClientSize.Height);

            cut.Focused = true;
            // Scrolling down to a partly hidden row brings its bottom exactly to the client bottom
            // and no further.
            tree.ScrollToFocusedItem();
            Assert.Equal(tree.ClientSize.Height, cut.Bounds.Bottom);

            tree.Items.Last().Focused = true;
            tree.ScrollToFocusedItem();
            Assert.Equal(tree.ClientSize.Height, tree.Items.Last().Bounds.Bottom);
            // Scrolling far past the end is clamped, so the last row stays flush with the bottom.
            tree.ScrollTo(new Point(0, 10000));
            Assert.Equal(tree.ClientSize.Height, tree.Items.Last().Bounds.Bottom);

            beta.Focused = true;
            // Scrolling up to a row above the view brings it to the top edge.
            tree.ScrollToFocusedItem();
            Assert.Equal(0, beta.Bounds.Y);
        }

        [Fact]
        public void AutomatedTreeDelaysLayoutUntilChangesStop()
        {
            // Setting this variable makes the tree hold layout while changes keep coming. 300 ms
            // after each expand, Beta still sits in row 1. After a further 1200 ms it has moved
            // below A1 and A2 to row 3, and G1 is at row 5.
            Environment.SetEnvironmentVariable("TORNETEC_AUTOMATED", "1");
            try
            {
                alpha.Expand();
                Pump(300);
                gamma.Expand();
                Pump(300);
                Assert.Equal(Row, beta.Bounds.Y);

                Pump(1200);
                Assert.Equal(3 * Row, beta.Bounds.Y);
                Assert.Equal(5 * Row, g1.Bounds.Y);
            }
            finally
            {
                // Cleared in finally so later tests run without the delay even when an assertion
                // fails.
                Environment.SetEnvironmentVariable("TORNETEC_AUTOMATED", null);
            }
        }

        [Fact]
        public void AutomationProvidersNavigateSelectAndFindItems()
        {
            alpha.Expand();
            Pump();
            // The provider property is non-public on the base TreeView type, so it is read by
            // reflection.
            var root = (IRawElementProviderFragmentRoot)typeof(torneTec.Common.Types.TreeView.TreeView)
                .GetProperty("UIAProvider", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tree);
            // The root's children are the root items. Alpha is expanded, so its last child is A2.
            IRawElementProviderFragment alphaProvider = root.Navigate(NavigateDirection.FirstChild);
            IRawElementProviderFragment gammaProvider = root.Navigate(NavigateDirection.LastChild);
            IRawElementProviderFragment betaProvider = alphaProvider.Navigate(NavigateDirection.NextSibling);
            IRawElementProviderFragment a2Provider = alphaProvider.Navigate(NavigateDirection.LastChild);
            Assert.Equal("Alpha Beta Gamma A2", string.Join(" ", new[] { alphaProvider, betaProvider, gammaProvider, a2Provider }.Select(p => p.GetPropertyValue(NameProperty))));
            Assert.Same(betaProvider, gammaProvider.Navigate(NavigateDirection.PreviousSibling));
            Assert.Same(alphaProvider, a2Provider.Navigate(NavigateDirection.Parent));
            Assert.Same(root, alphaProvider.Navigate(NavigateDirection.Parent));

            var handlerThreads = new HashSet<int>();
            a2.SelectionStateChanged += (sender, e) => handlerThreads.Add(Thread.CurrentThread.ManagedThreadId);
            beta.SelectionStateChanged += (sender, e) => handlerThreads.Add(Thread.CurrentThread.ManagedThreadId);
            // The provider calls come from a worker thread, as a UI Automation client's would. The
            // handler thread set ending with only this thread shows the selection changes ran on
            // the form's thread.
            OnWorkerThread(((ISelectionItemProvider)a2Provider).Select);
            OnWorkerThread(((ISelectionItemProvider)betaProvider).AddToSelection);
            Assert.Equal("A2,Beta", Names(tree.Selection));
            // The root reports the whole tree's selection, while Alpha reports only its selected
            // children.
            Assert.Equal(new[] { a2Provider, betaProvider }, ((ISelectionProvider)root).GetSelection());
            Assert.Equal(new[] { a2Provider }, ((ISelectionProvider)alphaProvider).GetSelection());
            OnWorkerThread(((ISelectionItemProvider)a2Provider).RemoveFromSelection);
            Assert.Equal("Beta", Names(tree.Selection));
            Assert.Equal(new[] { Thread.CurrentThread.ManagedThreadId }, handlerThreads);

            // The tree takes keyboard focus first, then the provider moves the focused item to
            // Gamma.
            tree.Focus();
            gammaProvider.SetFocus();
            Pump();
            Assert.Same(gamma, tree.FocusedItem);
            Assert.Same(gammaProvider, root.GetFocus());

            Point onBeta = tree.PointToScreen(new Point(beta.Bounds.X + 2, beta.Bounds.Y + 2));
            Point belowRows = tree.PointToScreen(new Point(100, 140));
            // A point on Beta gives Beta's provider, empty space inside the tree gives the root,
            // and a point left of and above the tree gives null.
            Assert.Same(betaProvider, root.ElementProviderFromPoint(onBeta.X, onBeta.Y));
            Assert.Same(root, root.ElementProviderFromPoint(belowRows.X, belowRows.Y));
            Assert.Null(root.ElementProviderFromPoint(tree.Left - 10, tree.Top - 10));
        }
    }
}
