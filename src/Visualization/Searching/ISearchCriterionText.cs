namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// A criterion that matches the search text against the target.
    /// </summary>
    public interface ISearchCriterionText : ISearchCriterionBase
    {
    }
}
