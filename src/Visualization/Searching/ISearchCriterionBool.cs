namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// A criterion that decides by a flag of the target and needs no search text.
    /// </summary>
    public interface ISearchCriterionBool : ISearchCriterionBase
    {
        /// <summary>
        /// Tests one target.
        /// </summary>
        /// <param name="target">the search target of an item</param>
        /// <returns><c>True</c> if the target matches; otherwise, <c>false</c>.</returns>
        bool Search(object target);
    }
}
