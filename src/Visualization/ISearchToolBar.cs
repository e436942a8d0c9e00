using torneTec.Visualization.Searching;

namespace torneTec.Visualization
{
    /// <summary>
    /// The state and the operations of a search toolbar.
    /// </summary>
    public interface ISearchToolBar
    {
        /// <summary>
        /// <value> The currently selected search criterion.</value>.
        /// </summary>
        ISearchCriterionBase CurrentSearchCriterion { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the view should be filtered; otherwise, false.</value>.
        /// </summary>
        bool FilterResults { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the button for regular expressions should be toggled; otherwise, false.</value>.
        /// </summary>
        bool RegEx { get; set; }

        /// <summary>
        /// <value> The phrase to searched for.</value>.
        /// </summary>
        string SearchText { get; set; }

        /// <summary>
        /// Clears all matchings items.
        /// </summary>
        void ClearAllMatches();

        /// <summary>
        /// Highlights all matches.
        /// </summary>
        /// <param name="item">item to search matches for.</param>
        void HighlightMatches(ISearchBarSearchItem item);

        /// <summary>
        /// Builds the toolbar's items from the configuration.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Searches the owner's items with the current criterion and phrase.
        /// </summary>
        /// <param name="forward">the search direction</param>
        /// <param name="forceProceeding">whether to search even when nothing changed</param>
        void PerformSearch(bool forward, bool forceProceeding);

        /// <summary>
        /// Updates the enabled state of the buttons and the colour of the search text field.
        /// </summary>
        void UpdateButtonStates();
    }
}
