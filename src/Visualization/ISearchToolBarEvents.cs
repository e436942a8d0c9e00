namespace torneTec.Visualization
{
    /// <summary>
    /// The events of a search toolbar.
    /// </summary>
    public interface ISearchToolBarEvents
    {
        /// <summary>
        /// Occurs when the search is aborted.
        /// </summary>
        event VoidEventHandler SearchAborted;

        /// <summary>
        /// Occurs when the search is aborting.
        /// </summary>
        event VoidEventHandler SearchAborting;

        /// <summary>
        /// Occurs when user selects next match.
        /// </summary>
        event VoidEventHandler SelectNextMatch;

        /// <summary>
        /// Occurs when the search, including highlighting all matches, is done.
        /// </summary>
        event VoidEventHandler SearchFinished;

        /// <summary>
        /// Occurs when the state of Filtering is changed to on / off.
        /// </summary>
        event BoolEventHandler FilterStateChanged;

        /// <summary>
        /// Occurs when user toggle regular expressions.
        /// </summary>
        event BoolEventHandler RegExStateChanged;

        /// <summary>
        /// Occurs when user selects previous match.
        /// </summary>
        event VoidEventHandler SelectPreviousMatch;

        /// <summary>
        /// Occurs when user selects highlight all matches.
        /// </summary>
        event VoidEventHandler HighlightAllMatches;

        /// <summary>
        /// Occurs when set of matching items are changed.
        /// </summary>
        event VoidEventHandler MatchingItemsChanged;

        /// <summary>
        /// Occurs when text for search is changed.
        /// </summary>
        event StringEventHandler SearchTextChanged;

        /// <summary>
        /// Occurs when search criterion is changed.
        /// </summary>
        event SearchCriterionEventHandler SearchCriterionChanged;
    }
}
