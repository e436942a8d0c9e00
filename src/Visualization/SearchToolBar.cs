/*
 * A Windows Forms tool strip that searches the item tree of an owner site and lets the user move
 * through, highlight or filter the matches. Typing a phrase or picking a criterion from the
 * drop-down sets allowSerach and leads to PerformSearch. PerformSearch walks the owner's Items
 * through HighlightMatchesRecursive and rebuilds the owner's MatchedItems list. The owner is told
 * about each step through events such as MatchingItemsChanged and SearchFinished, and the buttons
 * only raise events for it to act on. Initialize must run before most members are used, because it
 * creates every button and the text box. The Show* flags and the watermark are stored until then,
 * and a WinForms Timer can delay the search after typing.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using torneTec.Common.Types.Visualization;
using torneTec.Visualization.Searching;
using Timer = System.Windows.Forms.Timer;

namespace torneTec.Visualization
{
    /// <summary>
    /// The control itself.
    /// </summary>
    public class SearchToolBar : ToolStrip, ISearchToolBar, ISearchToolBarEvents, ISearchToolBarConfiguration
    {
        /// <summary>
        /// Gate for PerformSearch and HighlightMatches. Typing, picking a criterion and
        /// OnSearchCriterionChanged set it to true, and AbortSearch sets it back to false.
        /// </summary>
        public bool allowSerach = false;
        private ToolStripButton buttonFilterResults;
        private ToolStripButton buttonHighlightMatches;
        private ToolStripButton buttonNext;
        private ToolStripButton buttonPrev;
        private ToolStripButton buttonRegEx;
        private ToolStripDropDownButton buttonSearchCrit;
        /// <summary>
        /// Cached by OnHighlightAllMatches from the selected criterion and read by
        /// HighlightMatchesRecursive. A criterion that implements both interfaces fills this field
        /// and currentTextCriterion.
        /// </summary>
        private ISearchCriterionBool currentFlagCriterion;
        private ISearchCriterionBase currentlySelectedSearchCriterion;
        private ISearchCriterionText2 currentTextCriterion;
        /// <summary>
        /// Created by OnSearchTextChanged only when a delayed search is pending, and disposed and
        /// nulled by StartPerformSearch once it has fired.
        /// </summary>
        private Timer delayTimer;
        /// <summary>
        /// Set by AbortSearch while it empties the text box, so the TextChanged that follows does
        /// not start a new search or abort again.
        /// </summary>
        private bool ignoreTextChange;
        /// <summary>
        /// Set by HighlightMatchesRecursive when any item's Matching flag flips. Whoever raises
        /// MatchingItemsChanged resets it.
        /// </summary>
        private bool matchedItemsChanged;
        private ISearchToolBarSite owner;
        /// <summary>
        /// These flags keep the requested visibility until Initialize creates the items, and
        /// Initialize applies them.
        /// </summary>
        private bool showFiter = true;
        private bool showHighlightAll = true;
        private bool showRegEx = true;
        private bool showSearchCriterion = true;
        private bool showSelectNextPrev = true;
        private bool showTextField = true;
        private ToolBarTextBox textBoxSearchPhrase;
        private string watermark;


        /// <summary>
        /// The list of search criteria which should be available to the search toolbar control user.
        /// </summary>
        public List<ISearchCriterionBase> AvailableSearchCriteria { get; } = new List<ISearchCriterionBase>();

        /// <summary>
        /// When <see cref="DelaySearch"/> is set to 'true', this amount of time in milliseconds after typing
        /// occurs before the searching begins.
        /// </summary>
        public int DelaySearchTime { get; set; } = 700;

        /// <summary>
        /// create the search bar.
        /// </summary>
        /// <param name="owner">user control which contains the search bar</param>
        public SearchToolBar(ISearchToolBarSite owner)
        {
            // The owner may be null as far as MatchExists is concerned, but most other members
            // dereference it directly.
            this.owner = owner;
            this.Click += NavigatorToolStrip_Click;
        }

        /// <summary>
        /// <value> True if the NavigatorToolStrip contains a focused component; otherwise, false.</value>.
        /// </summary>
        public override bool Focused
        {
            // The base Focused ignores hosted controls, so each ToolStripControlHost item is
            // checked too, and the loop stops at the first focused one.
            get
            {
                var focused = base.Focused;
                for (var i = 0; i < Items.Count && !focused; i++)
                {
                    var toolHost = Items[i] as ToolStripControlHost;
                    if (toolHost != null)
                        focused = toolHost.Focused;
                }

                return focused;
            }
        }

        /// <summary>
        /// False when there is no owner, as after Dispose, when MatchedItems is null, or when the
        /// list is empty.
        /// </summary>
        private bool MatchExists => owner != null && owner.MatchedItems != null && owner.MatchedItems.Count > 0;

        /// <summary>
        /// <value> The currently selected search criterion.</value>.
        /// </summary>
        public ISearchCriterionBase CurrentSearchCriterion
        {
            get => currentlySelectedSearchCriterion;
            // The drop-down entry is found by its Text, and its Tag replaces the assigned value. A
            // different instance with the same Text therefore ends up as the registered criterion.
            // If nothing matches, the value is kept as given.
            set
            {
                var origCriterion = currentlySelectedSearchCriterion;
                currentlySelectedSearchCriterion = value;
                // A null criterion has no entry to look up.
                if (buttonSearchCrit != null && buttonSearchCrit.Visible && value != null)
                    for (var i = 0; i < buttonSearchCrit.DropDownItems.Count; ++i)
                        if (buttonSearchCrit.DropDownItems[i].Text.Equals(currentlySelectedSearchCriterion.Text))
                        {
                            // Position i works as an image index because Initialize added the
                            // icons in the same order, from index 0, to both image lists.
                            buttonSearchCrit.ImageIndex = i;
                            buttonSearchCrit.ToolTipText = buttonSearchCrit.DropDownItems[i].Text;
                            currentlySelectedSearchCriterion = (ISearchCriterionBase)buttonSearchCrit.DropDownItems[i].Tag;
                            buttonSearchCrit.Tag = currentlySelectedSearchCriterion;
                            UpdateButtonStates();
                            break;
                        }

                // Reference comparison between the old criterion and the final one. Assigning the
                // criterion that is already current raises nothing and starts no search.
                if (origCriterion != currentlySelectedSearchCriterion)
                {
                    // Runs the search or abort before listeners hear of the change; before
                    // Initialize there is nothing to search or abort yet. As in the drop-down's
                    // click handler, a criterion that takes a phrase enables the box again.
                    if (textBoxSearchPhrase != null)
                    {
                        // A bool-only criterion is not handled here; UpdateButtonStates, reached
                        // through OnSearchCriterionChanged, clears and disables the box for it.
                        if (!(currentlySelectedSearchCriterion is ISearchCriterionBool) || currentlySelectedSearchCriterion is ISearchCriterionText)
                            textBoxSearchPhrase.Enabled = true;
                        OnSearchCriterionChanged();
                    }
                    if (SearchCriterionChanged != null)
                        SearchCriterionChanged(origCriterion, currentlySelectedSearchCriterion);
                }
            }
        }

        /// <summary>
        /// <value> <c>True</c> if the view should be filtered; otherwise, false.</value>.
        /// </summary>
        public bool FilterResults
        {
            // Requires Initialize to have run. Setting Checked raises the button's CheckedChanged,
            // which forwards the new state through FilterStateChanged.
            get => buttonFilterResults.Checked;
            set => buttonFilterResults.Checked = value;
        }

        /// <summary>
        /// <value> <c>True</c> if the button for regular expressions should be toggled; otherwise, false.</value>.
        /// </summary>
        public bool RegEx
        {
            // Unlike the button click, setting this neither raises RegExStateChanged nor runs the
            // search again.
            get => buttonRegEx.Checked;
            set => buttonRegEx.Checked = value;
        }

        /// <summary>
        /// <value> The phrase to searched for.</value>.
        /// </summary>
        public string SearchText
        {
            get => textBoxSearchPhrase.Text;
            // Setting the text goes through the TextChanged handler wired in Initialize, so it can
            // search, delay a search or abort, as typing does.
            set => textBoxSearchPhrase.Text = value;
        }

        /// <summary>
        /// The watermark (provided by the owner).
        /// </summary>
        public string Watermark
        {
            get => watermark;
            set
            {
                // Stored so that Initialize can hand it to the text box, which does not exist
                // before then.
                watermark = value;
                if (textBoxSearchPhrase != null)
                    textBoxSearchPhrase.Watermark = value;
            }
        }

        /// <inheritdoc />
        /// <summary>
        /// <value> <c>True</c> if searching should be delayed after the search text is entered; otherwise, <c>false</c>.</value>.
        /// </summary>
        public bool DelaySearch { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the filter button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        public bool ShowFiter
        {
            get => showFiter;
            // Each Show* setter stores the flag and only touches its item if Initialize has
            // created it.
            set
            {
                showFiter = value;
                if (buttonFilterResults != null)
                    buttonFilterResults.Visible = value;
            }
        }

        /// <summary>
        /// <value> <c>True</c> if the highlight all button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        public bool ShowHighlightAll
        {
            get => showHighlightAll;
            set
            {
                showHighlightAll = value;
                if (buttonHighlightMatches != null)
                    buttonHighlightMatches.Visible = value;
            }
        }

        /// <summary>
        /// <value> <c>True</c> if the regular expression button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        public bool ShowRegEx
        {
            get => showRegEx;
            set
            {
                showRegEx = value;
                if (buttonRegEx != null)
                    buttonRegEx.Visible = value;
            }
        }

        /// <summary>
        /// <value> <c>True</c> if the search criterion button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        public bool ShowSearchCriterion
        {
            get => showSearchCriterion;
            set
            {
                showSearchCriterion = value;
                if (buttonSearchCrit != null)
                    buttonSearchCrit.Visible = value;
            }
        }

        /// <summary>
        /// <value> <c>True</c> if the next and previous buttons are shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        public bool ShowSelectNextPrev
        {
            get => showSelectNextPrev;
            set
            {
                // Next and previous share one flag.
                showSelectNextPrev = value;
                if (buttonNext != null)
                    buttonNext.Visible = value;
                if (buttonPrev != null)
                    buttonPrev.Visible = value;
            }
        }

        /// <summary>
        /// <value> <c>True</c> if the search text field is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        public bool ShowTextField
        {
            get => showTextField;
            set
            {
                showTextField = value;
                if (textBoxSearchPhrase != null)
                    textBoxSearchPhrase.Visible = value;
            }
        }

        #region Public

        /// <summary>
        /// Clears all matchings items.
        /// </summary>
        public void ClearAllMatches()
        {
            // Requires the owner and its MatchedItems to be non-null. With an empty list nothing
            // happens and no event is raised.
            if (owner.MatchedItems.Count > 0)
            {
                // Any is used here for its side effect. The assignment yields false, so Any never
                // stops early and visits every item, resetting each one's Matching flag.
                owner.MatchedItems.Any(i => i.Matching = false);
                owner.MatchedItems.Clear();
                if (MatchingItemsChanged != null)
                    MatchingItemsChanged();
                // Reset so that a flag set earlier does not raise MatchingItemsChanged a second
                // time after this notification.
                matchedItemsChanged = false;
            }
        }

        /// <summary>
        /// Highlights all matches.
        /// </summary>
        /// <param name="item">item to search matches for.</param>
        public void HighlightMatches(ISearchBarSearchItem item)
        {
            // Re-evaluates one subtree with the criteria cached by the last OnHighlightAllMatches
            // and leaves matches outside it alone. The event fires only if some item's Matching
            // state flipped.
            if (allowSerach)
            {
                HighlightMatchesRecursive(item);
                if (matchedItemsChanged)
                {
                    if (MatchingItemsChanged != null)
                        MatchingItemsChanged();
                    matchedItemsChanged = false;
                }
            }
        }

        /// <summary>
        /// Builds the strip items in display order. The strip's ImageList gets the criterion icons
        /// at 0..n-1, then next at n, previous at n+1, highlight at n+2, regex at n+3 and filter at
        /// n+4. With three criteria, for example, next is 3, previous 4, highlight 5, regex 6 and
        /// filter 7. No search runs and no criterion event is raised here.
        /// </summary>
        public virtual void Initialize()
        {
            Name = "Search Toolbar";

            ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };

            // Create the text box for search phrase (special case: do not add image at the beginning of image list)
            textBoxSearchPhrase = new ToolBarTextBox();
            Items.Add(textBoxSearchPhrase);
            textBoxSearchPhrase.Width = 123;
            textBoxSearchPhrase.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            textBoxSearchPhrase.TextChanged += TextBox_TextChanged;
            textBoxSearchPhrase.KeyDown += TextBox_KeyDown;
            textBoxSearchPhrase.Visible = showTextField;
            textBoxSearchPhrase.Name = "textbox searchphrase";
            textBoxSearchPhrase.Watermark = watermark;

            // Create the drop down button
            buttonSearchCrit = new ToolStripDropDownButton { DisplayStyle = ToolStripItemDisplayStyle.Image };
            // The drop-down keeps its own list mirroring the criterion icons, so an entry's
            // ImageIndex is the same in the menu and on the button.
            buttonSearchCrit.DropDown.ImageList = new ImageList { ColorDepth = ColorDepth.Depth32Bit };
            buttonSearchCrit.Name = "button criterion";
            buttonSearchCrit.Text = "button criterion";
            buttonSearchCrit.DropDownOpening += ButtonSearchCrit_DropDownOpening;
            // After the loop, index equals the number of criteria, which is the index the
            // next-button image receives below.
            var index = 0;
            foreach (var searchCriterion in AvailableSearchCriteria)
            {
                ImageList.Images.Add(searchCriterion.Icon);
                buttonSearchCrit.DropDown.ImageList.Images.Add(searchCriterion.Icon);
                var item = buttonSearchCrit.DropDownItems.Add(searchCriterion.Text);
                item.ImageIndex = index;
                item.ToolTipText = searchCriterion.Tooltip;
                item.Tag = searchCriterion;
                index++;
            }

            buttonSearchCrit.DropDownItemClicked += ButtonSearchCrit_DropDownItemClicked;

            Items.Add(buttonSearchCrit);
            buttonSearchCrit.Visible = showSearchCriterion;

            // Create button next
            ImageList.Images.Add(VisualizationResources.findNext);

            buttonNext = new ToolStripButton
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageIndex = index
            };
            buttonNext.ToolTipText = VisualizationResources.FindNextMatchTooltip;
            Items.Add(buttonNext);
            buttonNext.Click += ButtonNext_Click;
            buttonNext.Visible = showSelectNextPrev;
            buttonNext.Name = "button next";
            buttonNext.Text = "button next";

            // Create button prev
            ImageList.Images.Add(VisualizationResources.findPrev);

            buttonPrev = new ToolStripButton
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageIndex = ++index
            };
            buttonPrev.ToolTipText = VisualizationResources.FindPreviousMatchTooltip;
            Items.Add(buttonPrev);
            buttonPrev.Click += ButtonPrev_Click;
            buttonPrev.Visible = showSelectNextPrev;
            buttonPrev.Name = "button prev";
            buttonPrev.Text = "button prev";

            // Create button highlight all				
            ImageList.Images.Add(VisualizationResources.highlight_matches);
            buttonHighlightMatches = new ToolStripButton
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageIndex = ++index
            };
            buttonHighlightMatches.ToolTipText = VisualizationResources.HighlightMatchesTooltip;
            Items.Add(buttonHighlightMatches);
            buttonHighlightMatches.Click += ButtonHighlightMatches_Click;
            buttonHighlightMatches.Visible = showHighlightAll;
            buttonHighlightMatches.Name = "button highlight all matches";
            buttonHighlightMatches.Text = "button highlight all matches";

            // Create button regex
            ImageList.Images.Add(VisualizationResources.regularexpression);
            buttonRegEx = new ToolStripButton
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageIndex = ++index
            };
            buttonRegEx.ToolTipText = VisualizationResources.SearchWithRegExToolTip;
            Items.Add(buttonRegEx);
            buttonRegEx.Click += ButtonRegEx_Click;
            buttonRegEx.Visible = showRegEx;
            buttonRegEx.Name = "button regex";
            buttonRegEx.Text = "button regex";

            // Cretae button Filter
            ImageList.Images.Add(VisualizationResources.filter);
            buttonFilterResults = new ToolStripButton
            {
                DisplayStyle = ToolStripItemDisplayStyle.Image,
                ImageIndex = ++index
            };
            buttonFilterResults.ToolTipText = VisualizationResources.FilterResultsToolTip;
            Items.Add(buttonFilterResults);
            buttonFilterResults.Click += ButtonFilterResults_Click;
            buttonFilterResults.CheckedChanged += ButtonFilterResults_CheckedChanged;
            buttonFilterResults.Visible = showFiter;
            buttonFilterResults.Name = "button filter";
            buttonFilterResults.Text = "button filter";

            // A criterion assigned before Initialize skipped the lookup in the setter, because the
            // button did not exist yet, so it is matched by Text here. Without one, the first
            // entry becomes current.
            if (buttonSearchCrit.DropDownItems.Count > 0)
            {
                if (currentlySelectedSearchCriterion != null)
                {
                    for (var j = 0; j < buttonSearchCrit.DropDownItems.Count; j++)
                        if (buttonSearchCrit.DropDownItems[j].Text.Equals(currentlySelectedSearchCriterion.Text))
                        {
                            buttonSearchCrit.ImageIndex = j;
                            buttonSearchCrit.ToolTipText = buttonSearchCrit.DropDownItems[j].Text;
                            currentlySelectedSearchCriterion = (ISearchCriterionBase)buttonSearchCrit.DropDownItems[j].Tag;
                            buttonSearchCrit.Tag = currentlySelectedSearchCriterion;
                            break;
                        }
                }
                else
                {
                    buttonSearchCrit.ImageIndex = 0;
                    buttonSearchCrit.ToolTipText = buttonSearchCrit.DropDownItems[0].Text;
                    currentlySelectedSearchCriterion = (ISearchCriterionBase)buttonSearchCrit.DropDownItems[0].Tag;
                    buttonSearchCrit.Tag = currentlySelectedSearchCriterion;
                }
            }
            else
            {
                // With no criteria, searching is disabled entirely; the regex and filter buttons
                // stay enabled.
                textBoxSearchPhrase.Enabled = false;
                buttonSearchCrit.Enabled = false;
                buttonPrev.Enabled = false;
                buttonNext.Enabled = false;
                buttonHighlightMatches.Enabled = false;
            }
            UpdateButtonStates();
        }

        /// <summary>
        /// Requires Initialize and a non-null owner. The match state is captured before the run so
        /// that it can be compared with the result afterwards.
        /// </summary>
        public void PerformSearch(bool forward, bool forceProceeding)
        {
            if (allowSerach)
            {
                if (owner.Items.Count > 0)
                {
                    var matchExists = MatchExists;

                    // Falls back to the criterion that Initialize or the drop-down stored in the
                    // button's Tag.
                    if (currentlySelectedSearchCriterion == null)
                        currentlySelectedSearchCriterion = (ISearchCriterionBase)buttonSearchCrit.Tag;

                    // An empty phrase with a criterion that is not ISearchCriterionBool returns
                    // here without touching matches, events or button states.
                    if (string.IsNullOrEmpty(textBoxSearchPhrase.Text) && !(CurrentSearchCriterion is ISearchCriterionBool))
                        return;
                    OnHighlightAllMatches();
                    // OnHighlightAllMatches only raises MatchingItemsChanged when a flag flips. A
                    // search that finds nothing, starting from no matches, would otherwise notify
                    // no one, so this sends exactly one notification. With 2 matches before and 0
                    // after, ClearAllMatches has already raised it.
                    if (!MatchExists && !matchExists && MatchingItemsChanged != null)
                        MatchingItemsChanged();

                    if (SearchFinished != null)
                        SearchFinished();
                }
                else
                {// no items in tree
                    // With no items, stale matches are dropped silently: MatchingItemsChanged is
                    // not raised on this path.
                    if (MatchExists)
                    {
                        owner.MatchedItems.Any(i => i.Matching = false);
                        owner.MatchedItems.Clear();
                    }
                }
                UpdateButtonStates();
            }
        }

        /// <summary>
        /// Requires Initialize. Next, previous and highlight are usable only while matches exist.
        /// </summary>
        public virtual void UpdateButtonStates()
        {
            var matchExists = MatchExists;
            buttonPrev.Enabled = matchExists;
            buttonNext.Enabled = matchExists;
            buttonHighlightMatches.Enabled = matchExists;
            // The non-short-circuit | evaluates both operands. The result is the same: salmon only
            // when a phrase is entered and nothing matched.
            if (textBoxSearchPhrase.Text.Length == 0 | matchExists)
                textBoxSearchPhrase.BackColor = SystemColors.Window;
            else
                textBoxSearchPhrase.BackColor = Color.Salmon;
            // A criterion that is boolean but not textual takes no phrase. When the box held text,
            // clearing it goes through the TextChanged handler and can start a search.
            if (CurrentSearchCriterion is ISearchCriterionBool &&
                !(CurrentSearchCriterion is ISearchCriterionText))
            {
                textBoxSearchPhrase.Text = string.Empty;
                textBoxSearchPhrase.Enabled = false;
            }
        }

        #endregion Public

        #region Events (ISearchBarEvents)

        /// <summary>
        /// Occurs when the search is aborted.
        /// </summary>
        public event VoidEventHandler SearchAborted;

        /// <summary>
        /// Occurs when the search is aborting.
        /// </summary>
        public event VoidEventHandler SearchAborting;

        /// <summary>
        /// Occurs when user selects next match.
        /// </summary>
        public event VoidEventHandler SelectNextMatch;

        /// <summary>
        /// Occurs when the search, including highlighting all matches, is done.
        /// </summary>
        public event VoidEventHandler SearchFinished;

        /// <summary>
        /// Occurs when the state of Filtering is changed to on / off.
        /// </summary>
        public event BoolEventHandler FilterStateChanged;

        /// <summary>
        /// Occurs when user toggle regular expressions.
        /// </summary>
        public event BoolEventHandler RegExStateChanged;

        /// <summary>
        /// Occurs when user selects previous match.
        /// </summary>
        public event VoidEventHandler SelectPreviousMatch;

        /// <summary>
        /// Occurs when user selects hightlight all matches.
        /// </summary>
        public event VoidEventHandler HighlightAllMatches;

        /// <summary>
        /// Occurs when set of matching items are changed.
        /// </summary>
        public event VoidEventHandler MatchingItemsChanged;

        /// <summary>
        /// Occurs when text for search is changed.
        /// </summary>
        public event StringEventHandler SearchTextChanged;

        /// <summary>
        /// Occurs when search criterion is changed.
        /// </summary>
        public event SearchCriterionEventHandler SearchCriterionChanged;

        #endregion Events (ISearchBarEvents)

        #region Internal

        /// <summary>
        /// Listeners hear SearchAborting before anything is cleared and SearchAborted after all
        /// state is reset. The text is emptied under ignoreTextChange, otherwise
        /// OnSearchTextChanged would see the empty text and call AbortSearch again.
        /// SearchTextChanged is still raised with the empty text.
        /// </summary>
        protected internal virtual void AbortSearch()
        {
            if (SearchAborting != null)
                SearchAborting();

            ignoreTextChange = true;
            textBoxSearchPhrase.Text = string.Empty;
            // Raises MatchingItemsChanged only if something was matched.
            ClearAllMatches();
            UpdateButtonStates();
            ignoreTextChange = false;
            // Set last, so later calls to PerformSearch or HighlightMatches do nothing until
            // typing or a criterion choice enables them again.
            allowSerach = false;

            if (SearchAborted != null)
                SearchAborted();
        }

        /// <summary>
        /// Detaches the handlers wired in Initialize before the base class releases the items.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (textBoxSearchPhrase != null)
            {
                textBoxSearchPhrase.TextChanged -= TextBox_TextChanged;
                textBoxSearchPhrase.KeyDown -= TextBox_KeyDown;
            }

            if (buttonSearchCrit != null)
            {
                buttonSearchCrit.DropDownItemClicked -= ButtonSearchCrit_DropDownItemClicked;
                buttonSearchCrit.DropDownOpening -= ButtonSearchCrit_DropDownOpening;
            }

            if (buttonPrev != null)
                buttonPrev.Click -= ButtonPrev_Click;

            if (buttonNext != null)
                buttonNext.Click -= ButtonNext_Click;

            if (buttonHighlightMatches != null)
                buttonHighlightMatches.Click -= ButtonHighlightMatches_Click;

            if (buttonFilterResults != null)
                buttonFilterResults.Click -= ButtonFilterResults_Click;

            // A delayed search still pending would run against the released owner.
            delayTimer?.Stop();
            delayTimer?.Dispose();
            delayTimer = null;

            // With the owner gone, MatchExists reports false.
            owner = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Aborts when there is no criterion, or when a textual criterion that is not also boolean
        /// has an empty phrase. Any other criterion enables and runs the search. A criterion that
        /// is neither textual nor boolean gets here even with an empty phrase, but PerformSearch
        /// then returns early.
        /// </summary>
        protected virtual void OnSearchCriterionChanged()
        {
            if (CurrentSearchCriterion == null ||
                (CurrentSearchCriterion is ISearchCriterionText &&
                 string.IsNullOrEmpty(textBoxSearchPhrase?.Text) && !(CurrentSearchCriterion is ISearchCriterionBool)))
            {
                AbortSearch();
            }
            else
            {
                allowSerach = true;
                PerformSearch(true, false);
            }
            UpdateButtonStates();
        }

        protected virtual void OnSearchTextChanged(string text)
        {
            // avoid Textchanged feature (> use cases) we need a explicit search to get primary the selected search criterion
            if (!ignoreTextChange)
            {
                // Set before the empty check, so AbortSearch below immediately resets it to false.
                allowSerach = true;
                if (string.IsNullOrEmpty(textBoxSearchPhrase.Text) && !(CurrentSearchCriterion is ISearchCriterionBool))
                {
                    AbortSearch();
                    UpdateButtonStates();
                    return;
                }
                // Debounce: each keystroke restarts the same timer. With 700 ms, typing "a", "b",
                // "c" 200 ms apart runs one search 700 ms after "c". The interval is fixed when
                // the timer is created, so changing DelaySearchTime affects only the next timer.
                // An empty phrase with a boolean criterion never waits.
                if (DelaySearch && DelaySearchTime > 0 && !string.IsNullOrEmpty(textBoxSearchPhrase.Text))
                {
                    if (delayTimer == null)
                    {
                        delayTimer = new Timer();
                        delayTimer.Interval = DelaySearchTime;
                        // Fires on the UI thread. StartPerformSearch disposes the timer, so each
                        // timer searches once.
                        delayTimer.Tick += (sender, args) => { StartPerformSearch(); };
                        delayTimer.Start();
                    }
                    else
                    {
                        delayTimer.Stop();
                        delayTimer.Start();
                    }
                }
                else
                {
                    StartPerformSearch();
                }
            }
        }

        /// <summary>
        /// The position in AvailableSearchCriteria equals the icon index because Initialize added
        /// the icons in that order. CurrentSearchCriterion must be non-null here.
        /// </summary>
        protected void UpdateSearchCritButton()
        {
            var index = AvailableSearchCriteria.IndexOf(CurrentSearchCriterion);
            buttonSearchCrit.ToolTipText = CurrentSearchCriterion.Tooltip;
            buttonSearchCrit.ImageIndex = index;
            buttonSearchCrit.Tag = CurrentSearchCriterion;
        }

        #endregion Internal

        #region Private

        /// <summary>
        /// Runs for both clicks and FilterResults assignments, since both change Checked.
        /// </summary>
        private void ButtonFilterResults_CheckedChanged(object sender, System.EventArgs e)
        {
            if (FilterStateChanged != null)
                FilterStateChanged(buttonFilterResults.Checked);
            UpdateButtonStates();
        }

        private void ButtonFilterResults_Click(object sender, System.EventArgs e)
        {
            // Toggling Checked here raises CheckedChanged, and that handler does the notifying.
            buttonFilterResults.Checked = !buttonFilterResults.Checked;
        }

        private void ButtonHighlightMatches_Click(object sender, System.EventArgs e)
        {
            if (HighlightAllMatches != null)
                HighlightAllMatches();
        }

        private void ButtonNext_Click(object sender, System.EventArgs e)
        {
            if (SelectNextMatch != null)
                SelectNextMatch();
        }

        private void ButtonPrev_Click(object sender, System.EventArgs e)
        {
            if (SelectPreviousMatch != null)
                SelectPreviousMatch();
        }

        /// <summary>
        /// The new regex state is announced first, then the current phrase is searched again under
        /// the usual allowSerach and empty-phrase rules.
        /// </summary>
        private void ButtonRegEx_Click(object sender, System.EventArgs e)
        {
            // Toggle property
            buttonRegEx.Checked = !buttonRegEx.Checked;
            if (RegExStateChanged != null)
                RegExStateChanged(buttonRegEx.Checked);
            PerformSearch(true, false);
            UpdateButtonStates();
        }

        /// <summary>
        /// The old criterion is still current when the text is cleared for a bool-only pick. A
        /// textual old criterion therefore sees an empty phrase in OnSearchTextChanged and aborts
        /// before the new criterion is assigned.
        /// </summary>
        private void ButtonSearchCrit_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            allowSerach = true;
            var selectedCriterion = e.ClickedItem.Tag as ISearchCriterionBase;
            if (selectedCriterion is ISearchCriterionBool && !(selectedCriterion is ISearchCriterionText))
            {
                // boolean search if selectedCriterion cannot support normal search criterion (isSelected, isChecked... do not support strings)
                // SearchText is not used in this case by default and disabled (elimination of standard undefined behavior)
                textBoxSearchPhrase.Text = string.Empty;
                textBoxSearchPhrase.Enabled = false;
                allowSerach = true;
            }
            else
            {
                textBoxSearchPhrase.Enabled = true;
                allowSerach = true;
            }
            // When the same criterion is picked again, the setter sees no change and runs no
            // search.
            CurrentSearchCriterion = selectedCriterion;
            // Replaces the tooltip, which the setter had set to the entry's Text, with the
            // criterion's own Tooltip.
            UpdateSearchCritButton();
        }

        private void ButtonSearchCrit_DropDownOpening(object sender, System.EventArgs eventArgs)
        {
            // Open the drop down to the left when it would otherwise extend past the right border of the screen.
            var searchToolbarScreenCoordinates = PointToScreen(buttonSearchCrit.Bounds.Location);
            Rectangle screenBounds = Screen.FromControl(this).Bounds;
            var itemWidth = buttonSearchCrit.DropDown.Bounds.Width;
            // Example: the button is at screen X 1800, the drop-down is 300 wide and the screen's
            // right edge is 1920. Then 1800 + 150 = 1950 > 1920, so the drop-down opens BelowLeft.
            buttonSearchCrit.DropDownDirection = (searchToolbarScreenCoordinates.X + itemWidth / 2 > screenBounds.Right)
                ? ToolStripDropDownDirection.BelowLeft
                : ToolStripDropDownDirection.BelowRight;
        }

        private System.IntPtr GetWindowHandle()
        {
            var h = System.IntPtr.Zero;
            if (this.InvokeRequired)
                h = (System.IntPtr)this.Invoke(new System.Func<System.IntPtr>(GetWindowHandle));
            else
                h = this.Handle;
            return h;
        }

        /// <summary>
        /// Post-order walk: children first, from last to first, then the item itself. Each match is
        /// inserted at index 0. After a cleared list, roots A (children a1, a2) and B, visited B
        /// then A, give [A, a1, a2, B]: top-to-bottom order.
        /// </summary>
        private void HighlightMatchesRecursive(ISearchBarSearchItem currentItem)
        {
            if (currentItem != null)
            {
                var oldMatchingState = currentItem.Matching;
                if (currentItem.Items != null)
                    for (var i = currentItem.Items.Count - 1; i >= 0; --i)
                    {
                        var subitem = currentItem.Items[i];
                        HighlightMatchesRecursive(subitem);
                    }
                // The flag criterion decides first. If it yields false, the text criterion is
                // skipped. If there is no flag criterion, ?? true lets the text criterion decide.
                // With neither, the item does not match.
                var matching = currentFlagCriterion?.Search(currentItem.SearchTarget);
                if ((matching ?? true) && currentTextCriterion != null)
                    matching = currentTextCriterion.Search(currentItem.SearchTarget, textBoxSearchPhrase.Text, buttonRegEx.Checked);
                currentItem.Matching = matching ?? false;
                if (currentItem.Matching)
                {
                    if (!owner.MatchedItems.Contains(currentItem))
                        owner.MatchedItems.Insert(0, currentItem);
                }
                else
                {
                    // Only items that were matching are looked up for removal.
                    if (oldMatchingState && owner.MatchedItems.Contains(currentItem))
                        owner.MatchedItems.Remove(currentItem);
                }

                if (!matchedItemsChanged && oldMatchingState != currentItem.Matching)
                    matchedItemsChanged = true;
            }
        }

        private void NavigatorToolStrip_Click(object sender, System.EventArgs e)
        {
            // Clicking the strip outside a focused hosted control moves focus to the parent, which
            // must exist.
            if (!Focused) this.Parent.Focus();
        }

        /// <summary>
        /// Clears before re-evaluating, which resets every previous match to false. Every item that
        /// matches now therefore counts as changed, and one run can raise MatchingItemsChanged
        /// twice: once from ClearAllMatches and once below.
        /// </summary>
        private void OnHighlightAllMatches()
        {
            currentTextCriterion = currentlySelectedSearchCriterion as ISearchCriterionText2;
            currentFlagCriterion = currentlySelectedSearchCriterion as ISearchCriterionBool;
            ClearAllMatches();
            var currentItems = owner.Items;
            for (var i = currentItems.Count - 1; i >= 0; --i)
            {
                var item = currentItems[i];
                HighlightMatchesRecursive(item);
            }
            if (matchedItemsChanged)
            {
                if (MatchingItemsChanged != null)
                    MatchingItemsChanged();
                matchedItemsChanged = false;
            }
        }

        /// <summary>
        /// Marshals to the UI thread when called from another thread. The timer cleanup runs both
        /// inside the invoked call and again afterwards; the null checks make the second pass
        /// harmless. Nulling the timer lets the next keystroke create a fresh one.
        /// </summary>
        private void StartPerformSearch()
        {
            if (this.InvokeRequired)
                this.Invoke(new System.Windows.Forms.MethodInvoker(StartPerformSearch));
            else
                PerformSearch(true, false);
            delayTimer?.Stop();
            delayTimer?.Dispose();
            delayTimer = null;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Swallowing Tab keeps it out of the text box and hands focus to the owner instead.
            if (e.KeyCode == Keys.Tab)
            {
                e.SuppressKeyPress = true;
                e.Handled = true;
                owner.Focus();
            }
        }

        private void TextBox_TextChanged(object sender, System.EventArgs e)
        {
            // preserve real current text (block not complete)
            var searchText = textBoxSearchPhrase.Text;
            // The search runs before SearchTextChanged listeners are told. The text captured
            // beforehand is what they receive, even if the search clears the box, as
            // UpdateButtonStates does for a bool-only criterion.
            OnSearchTextChanged(searchText);

            if (SearchTextChanged != null)
                SearchTextChanged(searchText);
        }

        #endregion Private
    }
}
