/*
 * Shows a tree, a search toolbar, a grid with check boxes, a spin button and a wizard in one
 * window. The constructor builds two matching hierarchies: TextTreeViewItems shown in the tree,
 * and SearchItem wrappers kept in Items, which the toolbar gets through the form as its site. A
 * match sets a wrapper's Matching flag, which adds the wrapped item to the tree's selection, and
 * clearing the flag deselects it. TextCriterion does the text test on each item. SpinHost forwards
 * painting and mouse input to the spin button it owns, and its value is echoed in a label.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using torneTec.Common.Types.DataGridTreeView;
using torneTec.Common.Types.TreeView;
using torneTec.Common.Types.Wizard;
using torneTec.Common.Wizard;
using torneTec.Visualization;
using torneTec.Visualization.Common;
using torneTec.Visualization.Searching;
using torneTec.Visualization.SpinButton;
using SelectionMode = torneTec.Common.Types.TreeView.SelectionMode;
using TreeView = torneTec.Common.Types.TreeView.TreeView;

namespace torneTec.Example
{
    /// <summary>
    /// A form that shows the library's Windows Forms controls doing their work for a caller.
    /// </summary>
    public class ExampleForm : Form, ISearchToolBarSite
    {
        private readonly TreeView tree = new TreeView { Dock = DockStyle.Fill, SelectionMode = SelectionMode.All };

        /// <summary>Builds the form, its tree, search toolbar, grid, spin button and wizard button.</summary>
        public ExampleForm()
        {
            Text = "torneTec example";
            ClientSize = new Size(720, 420);

            // Each string is "parent:child,child,...", so "Fruit:apple,banana,cherry" yields
            // parent Fruit with three children; names therefore cannot contain ':' or ','.
            foreach (var group in new[] { "Fruit:apple,banana,cherry", "Vegetables:bean,carrot,leek" })
            {
                var parts = group.Split(':');
                var parent = new TextTreeViewItem(parts[0]);
                // Each wrapper holds the same TextTreeViewItem as the tree node it mirrors, so a
                // match can be mapped back to that node.
                var parentItem = new SearchItem(parent);
                foreach (var name in parts[1].Split(','))
                {
                    var child = new TextTreeViewItem(name);
                    parent.Items.Add(child);
                    parentItem.Items.Add(new SearchItem(child));
                }
                tree.Items.Add(parent);
                Items.Add(parentItem);
            }
            tree.ExpandAll();

            // Passing the form makes it the site; Initialize is called last, after the criterion
            // and watermark are set.
            var search = new SearchToolBar(this) { Dock = DockStyle.Top };
            search.AvailableSearchCriteria.Add(new TextCriterion());
            search.Watermark = "Search the tree";
            search.Initialize();

            var grid = new DataGridTreeView { Dock = DockStyle.Fill, CheckBoxes = true };
            grid.Columns.Add(new DataGridTreeViewColumn { Name = "Name", HeaderText = "Name", Width = 160 });
            grid.Columns.Add("Value", "Value");
            var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 2 };
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            // The first row takes all height left after the fixed 44-pixel bottom bar, and the two
            // columns split the width evenly.
            layout.RowStyles.Add(new RowStyle(SizeType.Absolute, 44));

            var left = new Panel { Dock = DockStyle.Fill };
            // Docked controls are laid out starting with the last one added, so the toolbar takes
            // the top strip first and the tree fills what remains; adding them in the other order
            // would let the tree cover the toolbar.
            left.Controls.Add(tree);
            left.Controls.Add(search);
            layout.Controls.Add(left, 0, 0);
            layout.Controls.Add(grid, 1, 0);

            var spinHost = new SpinHost();
            var spinValue = new Label { AutoSize = true, Text = "Value: 0", Margin = new Padding(6, 12, 12, 0) };
            // The handler receives the new value directly and rewrites the label with it.
            spinHost.Spin.ValueChanged += (sender, value) => spinValue.Text = "Value: " + value;
            var wizardButton = new Button { Text = "Wizard...", AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
            wizardButton.Click += (sender, e) => ShowWizard();
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Fill };
            bottom.Controls.AddRange(new Control[] { spinHost, spinValue, wizardButton });
            layout.Controls.Add(bottom, 0, 1);
            // The bottom bar sits in column 0 of row 1 and spans both columns.
            layout.SetColumnSpan(bottom, 2);
            Controls.Add(layout);

            // Each Add returns the new node, so child rows are added under it; banana shows as
            // checked because the grid has CheckBoxes on.
            var fruit = grid.Nodes.Add("Fruit", "3");
            fruit.Nodes.Add("apple", "red");
            fruit.Nodes.Add("banana", "yellow").Checked = true;
            grid.Nodes.Add("Vegetables", "3").Nodes.Add("carrot", "orange");
            grid.ExpandAll();
        }

        /// <summary>The tree's items as the search toolbar sees them.</summary>
        public IList<ISearchBarSearchItem> Items { get; } = new List<ISearchBarSearchItem>();

        /// <summary>The items the last search matched.</summary>
        public IList<ISearchBarSearchItem> MatchedItems { get; } = new List<ISearchBarSearchItem>();

        /// <summary>Starts the example.</summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new ExampleForm());
        }

        private void ShowWizard()
        {
            // The panes appear in the order they are added, and the using block disposes the
            // dialog once ShowWizard returns.
            using (var wizard = new WizardDialog())
            {
                wizard.AddWizardPane(new Pane("Welcome", "This wizard has two panes. Press Next."));
                wizard.AddWizardPane(new Pane("Done", "Press Finish to close the wizard."));
                wizard.ShowWizard(this);
            }
        }

        /// <summary>A tree item to search; a match selects it in the tree.</summary>
        private class SearchItem : ISearchBarSearchItem
        {
            private readonly TextTreeViewItem item;
            private bool matching;

            public SearchItem(TextTreeViewItem item)
            {
                this.item = item;
            }

            public bool Matching
            {
                get
                {
                    return matching;
                }
                set
                {
                    // The flag is stored before the tree selection is changed, so the getter
                    // reports the new value from then on.
                    matching = value;
                    if (value)
                    {
                        // AddToSelection keeps earlier matches selected, so every matching item is
                        // highlighted together.
                        item.AddToSelection();
                    }
                    else
                    {
                        item.Deselect();
                    }
                }
            }

            /// <summary>
            /// Holds the wrappers of child items; it stays empty for the leaves.
            /// </summary>
            public IList<ISearchBarSearchItem> Items { get; } = new List<ISearchBarSearchItem>();

            /// <summary>
            /// The wrapped tree item is the object TextCriterion.Search receives and casts back.
            /// </summary>
            public object SearchTarget => item;
        }

        /// <summary>Finds tree items by their text, ignoring case.</summary>
        private class TextCriterion : ISearchCriterionText2
        {
            public string Text => "Text";

            /// <summary>
            /// A blank 16x16 bitmap serves as the criterion's icon.
            /// </summary>
            public Image Icon { get; } = new Bitmap(16, 16);

            public string Tooltip => "Search the item texts";

            public bool Search(object target, string text, bool regex)
            {
                // The target must be a TextTreeViewItem or the cast throws. With regex the text is
                // a pattern, e.g. "^b" matches banana and bean; otherwise it is a case-insensitive
                // substring, so "AN" matches banana and bean. An invalid pattern makes
                // Regex.IsMatch throw ArgumentException.
                var itemText = ((TextTreeViewItem)target).Text;
                return regex
                    ? Regex.IsMatch(itemText, text, RegexOptions.IgnoreCase)
                    : itemText.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>The window that draws the spin button and hands it the mouse input.</summary>
        private class SpinHost : Control, IParentWindow
        {
            public SpinHost()
            {
                // The size is set first so that ClientRectangle, passed to the spin button, is the
                // full 20x36 area.
                Size = new Size(20, 36);
                Spin = new IntegerSpinButton(ClientRectangle, this);
            }

            public IntegerSpinButton Spin { get; }

            protected override void OnPaint(PaintEventArgs e) => Spin.Draw(e);

            protected override void OnMouseDown(MouseEventArgs e) => Spin.OnLButtonDown(e);

            protected override void OnMouseMove(MouseEventArgs e) => Spin.OnMouseMove(e);

            protected override void OnMouseUp(MouseEventArgs e) => Spin.OnMouseUp(e);
        }

        /// <summary>A wizard pane with a caption and one line of text.</summary>
        private class Pane : UserControl, IWizardPane, IWizardCaptionStringProvider
        {
            public Pane(string caption, string text)
            {
                CaptionString = caption;
                // The label fills the pane, so its text wraps to the pane's width.
                Controls.Add(new Label { Text = text, Dock = DockStyle.Fill });
            }

            public string CaptionString { get; }

            /// <summary>
            /// The pane holds no state, so it has nothing to do when it is entered or left, or when
            /// the wizard finishes or is canceled.
            /// </summary>
            public void PaneEntered()
            {
            }

            public void PaneLeft()
            {
            }

            public void WizardFinished()
            {
            }

            public void WizardCanceled()
            {
            }
        }
    }
}
