/*
 * Checks SearchToolBar against a fake site that holds a small item tree, using two search
 * criteria: one matches names and one matches a flag. The constructor builds the tree alpha (with
 * children alpine and beta) plus alps, adds the criteria, calls Initialize and logs every toolbar
 * event by name into one list. Tests set SearchText or click toolbar items by key. They then read
 * back the site's MatchedItems, the Matching flags on items, the logged event order and the state
 * of the text box and buttons. Search runs synchronously unless DelaySearch is on, which is why
 * most assertions follow the assignment directly.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using torneTec.Visualization;
using torneTec.Visualization.Searching;
using Xunit;

namespace torneTec.Tests.Visualization
{
    public class SearchToolBarTests : IDisposable
    {
        /// <summary>
        /// A test item whose SearchTarget is itself, so the criteria can cast the target back to
        /// Item.
        /// </summary>
        private class Item : ISearchBarSearchItem
        {
            public Item(string name, bool flag = false, params Item[] children)
            {
                Name = name;
                Flag = flag;
                Items = children;
            }

            public string Name { get; }
            public bool Flag { get; }
            public bool Matching { get; set; }
            public IList<ISearchBarSearchItem> Items { get; }
            public object SearchTarget => this;
        }

        private class Site : UserControl, ISearchToolBarSite
        {
            public IList<ISearchBarSearchItem> Items { get; } = new List<ISearchBarSearchItem>();
            public IList<ISearchBarSearchItem> MatchedItems { get; } = new List<ISearchBarSearchItem>();
        }

        private class Criterion : ISearchCriterionBase
        {
            public string Text { get; set; }
            public Image Icon { get; } = new Bitmap(16, 16);
            public string Tooltip => Text;
        }

        private class NameCriterion : Criterion, ISearchCriterionText2
        {
            /// <summary>
            /// Plain mode is a case-sensitive substring test on Name; regex mode passes the phrase
            /// to Regex.IsMatch unchanged.
            /// </summary>
            public bool Search(object target, string text, bool regex) =>
                regex ? Regex.IsMatch(((Item)target).Name, text) : ((Item)target).Name.Contains(text);
        }

        private class FlagCriterion : Criterion, ISearchCriterionBool
        {
            /// <summary>
            /// Ignores any phrase and matches the items whose Flag is set.
            /// </summary>
            public bool Search(object target) => ((Item)target).Flag;
        }

        private readonly Form form = new Form();
        private readonly Site site = new Site { Dock = DockStyle.Fill };
        private readonly SearchToolBar bar;
        private readonly NameCriterion byName = new NameCriterion { Text = "Name" };
        private readonly FlagCriterion byFlag = new FlagCriterion { Text = "Flagged" };
        /// <summary>
        /// alpha, alpine, beta and alps are created in the constructor because alpha needs its
        /// children first.
        /// </summary>
        private readonly Item alpha, alpine, beta, alps;
        private readonly List<string> events = new List<string>();

        public SearchToolBarTests()
        {
            alpine = new Item("alpine");
            beta = new Item("beta", true);
            alpha = new Item("alpha", false, alpine, beta);
            alps = new Item("alps", true);
            site.Items.Add(alpha);
            site.Items.Add(alps);

            bar = new SearchToolBar(site);
            bar.AvailableSearchCriteria.Add(byName);
            bar.AvailableSearchCriteria.Add(byFlag);
            bar.Watermark = "Search";
            // Initialize runs after the criteria and watermark are set, and the handlers are
            // attached after it, so nothing it raises lands in events.
            bar.Initialize();
            bar.SearchAborting += () => events.Add("aborting");
            bar.SearchAborted += () => events.Add("aborted");
            bar.SearchFinished += () => events.Add("finished");
            bar.MatchingItemsChanged += () => events.Add("matches");
            bar.SelectNextMatch += () => events.Add("next");
            bar.SelectPreviousMatch += () => events.Add("prev");
            bar.HighlightAllMatches += () => events.Add("highlight");
            bar.FilterStateChanged += on => events.Add("filter " + on);
            bar.RegExStateChanged += on => events.Add("regex " + on);
            bar.SearchCriterionChanged += (o, n) => events.Add("criterion " + o?.Text + ">" + n?.Text);
            site.Controls.Add(bar);
            form.Controls.Add(site);
            form.Show();
        }

        public void Dispose() => form.Dispose();

        /// <summary>
        /// The search phrase box, looked up by the key the toolbar gives it.
        /// </summary>
        private ToolBarTextBox Box => (ToolBarTextBox)bar.Items["textbox searchphrase"];

        /// <summary>
        /// The matched items' names joined in the order the site received them, for example
        /// "alpha,alpine,alps".
        /// </summary>
        private string Matched => string.Join(",", site.MatchedItems.Cast<Item>().Select(i => i.Name));

        [Fact]
        public void TypingHighlightsAndListsMatchesInViewOrder()
        {
            // With no criterion chosen, the first one added becomes current.
            Assert.Same(byName, bar.CurrentSearchCriterion);

            bar.SearchText = "al";

            // The order follows the view: alpha, then its child alpine, then alps; beta is skipped
            // because "beta" does not contain "al".
            Assert.Equal("alpha,alpine,alps", Matched);
            Assert.True(alpine.Matching);
            Assert.False(beta.Matching);
            // A search with matches reports the new matches before it reports that it finished.
            Assert.Equal(new[] { "matches", "finished" }, events);
            Assert.True(bar.Items["button next"].Enabled);
            Assert.Equal(SystemColors.Window, Box.BackColor);
        }

        /// <summary>
        /// Clearing the phrase is an abort, not a search: the toolbar announces it, empties the
        /// matches, then confirms; the Matching flags set by the earlier search are reset and Next
        /// is disabled.
        /// </summary>
        [Fact]
        public void EmptyPhraseAbortsAndClearsMatches()
        {
            bar.SearchText = "al";
            events.Clear();

            bar.SearchText = string.Empty;

            Assert.Equal(new[] { "aborting", "matches", "aborted" }, events);
            Assert.Empty(site.MatchedItems);
            Assert.False(alpha.Matching);
            Assert.False(bar.Items["button next"].Enabled);
        }

        [Fact]
        public void FlagCriterionSearchesWithoutTextAndDisablesTheBox()
        {
            bar.SearchText = "al";
            events.Clear();

            ((ToolStripDropDownButton)bar.Items["button criterion"]).DropDownItems[1].PerformClick();

            // The click above picks the second drop-down entry, byFlag; a boolean criterion needs
            // no phrase, so the box is disabled, its text is cleared, and beta and alps match on
            // their Flag alone.
            Assert.Same(byFlag, bar.CurrentSearchCriterion);
            Assert.False(Box.Enabled);
            Assert.Equal(string.Empty, bar.SearchText);
            Assert.Equal("beta,alps", Matched);
            // The change event names the old and the new criterion by their Text.
            Assert.Contains("criterion Name>Flagged", events);
        }

        [Fact]
        public void NoMatchTurnsTheBoxSalmonAndStillReportsTheSearch()
        {
            bar.SearchText = "zz";

            Assert.Empty(site.MatchedItems);
            // With no matches the box turns Salmon, yet the search still reports matches and
            // finished, with an empty set.
            Assert.Equal(Color.Salmon, Box.BackColor);
            Assert.Equal(new[] { "matches", "finished" }, events);
        }

        [Fact]
        public void RegExToggleSearchesAgain()
        {
            // As a plain substring the pattern matches nothing, since no name contains those
            // literal characters.
            bar.SearchText = "^al.s$";
            Assert.Empty(site.MatchedItems);

            // Switching regex on searches again with the same phrase; only "alps" is four letters
            // starting "al" and ending "s", so "alpha" and "alpine" fail.
            bar.Items["button regex"].PerformClick();

            Assert.True(bar.RegEx);
            Assert.Contains("regex True", events);
            Assert.Equal("alps", Matched);
        }

        [Fact]
        public void DelayedSearchRunsOnceAfterTheLastChange()
        {
            // With a 100 millisecond delay each new phrase restarts the wait, so three quick
            // assignments lead to one search, for "alp".
            bar.DelaySearch = true;
            bar.DelaySearchTime = 100;

            bar.SearchText = "a";
            bar.SearchText = "al";
            bar.SearchText = "alp";
            // Nothing has run yet, because no time has passed for the delay to elapse.
            Assert.Empty(site.MatchedItems);

            var until = DateTime.Now.AddMilliseconds(600);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
            }

            // "alp" occurs in alpha, alpine and alps.
            Assert.Equal("alpha,alpine,alps", Matched);
            Assert.Equal(1, events.Count(e => e == "finished"));

            // A search still pending when the toolbar goes away does not run.
            bar.SearchText = "be";
            // Disposing the toolbar while "be" is still waiting must drop that search, so the
            // count of finished events stays at one.
            bar.Dispose();
            until = DateTime.Now.AddMilliseconds(300);
            while (DateTime.Now < until)
            {
                Application.DoEvents();
            }
            Assert.Equal(1, events.Count(e => e == "finished"));
        }

        [Fact]
        public void ButtonsRaiseTheirEvents()
        {
            bar.SearchText = "al";
            events.Clear();

            // Each button raises its own event once; the filter button switches FilterResults on
            // and reports the new state.
            bar.Items["button next"].PerformClick();
            bar.Items["button prev"].PerformClick();
            bar.Items["button highlight all matches"].PerformClick();
            bar.Items["button filter"].PerformClick();

            Assert.Equal(new[] { "next", "prev", "highlight", "filter True" }, events);
            Assert.True(bar.FilterResults);
        }

        [Fact]
        public void CurrentSearchCriterionRaisesChangedOnlyOnARealChange()
        {
            bar.SearchText = "al";
            events.Clear();

            // Reassigning the current criterion is ignored: no event is raised and no new search
            // runs.
            bar.CurrentSearchCriterion = byName;
            Assert.Empty(events);

            // A real change runs the search again with the flag criterion and disables the inner
            // TextBox.
            bar.CurrentSearchCriterion = byFlag;
            Assert.Equal("criterion Name>Flagged", events.Last());
            Assert.Equal("beta,alps", Matched);
            Assert.False(Box.TextBox.Enabled);

            bar.CurrentSearchCriterion = byName;
            Assert.True(Box.TextBox.Enabled);

            // Setting null aborts the search and reports a change to no criterion, whose Text
            // shows as empty.
            bar.CurrentSearchCriterion = null;
            Assert.Equal(new[] { "aborted", "criterion Name>" }, events.Skip(events.Count - 2));
        }

        [Fact]
        public void CriterionChosenBeforeInitializeBecomesCurrent()
        {
            // A second toolbar on the same site; a criterion set before Initialize must survive it
            // and already disable the phrase box.
            using (var preset = new SearchToolBar(site))
            {
                preset.AvailableSearchCriteria.Add(byName);
                preset.AvailableSearchCriteria.Add(byFlag);
                preset.CurrentSearchCriterion = byFlag;
                preset.Initialize();

                Assert.Same(byFlag, preset.CurrentSearchCriterion);
                Assert.False(preset.Items["textbox searchphrase"].Enabled);
            }
        }
    }
}
