using System.Collections.Generic;
using torneTec.Visualization.Searching;

namespace torneTec.Visualization
{
    /// <summary>
    /// The settings of a search toolbar, made before it is initialized.
    /// </summary>
    public interface ISearchToolBarConfiguration
    {
        /// <summary>
        /// The list of search criteria which should be available to the search toolbar control user.
        /// </summary>
        List<ISearchCriterionBase> AvailableSearchCriteria { get; }

        /// <summary>
        /// <value> <c>True</c> if searching should be delayed after the search text is entered; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool DelaySearch { get; set; }

        /// <summary>
        /// When <see cref="DelaySearch"/> is set to 'true', this amount of time in milliseconds after typing
        /// occurs before the searching begins.
        /// </summary>
        int DelaySearchTime { get; set; }

        /// <summary>
        /// The watermark shown in the empty search text field.
        /// </summary>
        string Watermark { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the filter button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool ShowFiter { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the highlight all button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool ShowHighlightAll { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the regular expression button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool ShowRegEx { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the search criterion button is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool ShowSearchCriterion { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the next and previous buttons are shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool ShowSelectNextPrev { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the search text field is shown; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool ShowTextField { get; set; }
    }
}
