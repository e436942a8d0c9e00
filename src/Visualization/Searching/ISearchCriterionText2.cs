namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// A text criterion that searches plain text or a regular expression.
    /// </summary>
    public interface ISearchCriterionText2 : ISearchCriterionText
    {
        /// <summary>
        /// Tests one target.
        /// </summary>
        /// <param name="target">the search target of an item</param>
        /// <param name="text">the search phrase</param>
        /// <param name="regex"><c>True</c> if the phrase is a regular expression</param>
        /// <returns><c>True</c> if the target matches; otherwise, <c>false</c>.</returns>
        bool Search(object target, string text, bool regex);
    }
}
