using torneTec.Visualization.Searching;

namespace torneTec.Visualization
{
    /// <summary>
    /// Handles a search toolbar event that carries no data.
    /// </summary>
    public delegate void VoidEventHandler();

    /// <summary>
    /// Handles a search toolbar event that carries a new state.
    /// </summary>
    /// <param name="value">the new state</param>
    public delegate void BoolEventHandler(bool value);

    /// <summary>
    /// Handles a search toolbar event that carries a text.
    /// </summary>
    /// <param name="text">the new text</param>
    public delegate void StringEventHandler(string text);

    /// <summary>
    /// Handles a change of the search criterion.
    /// </summary>
    /// <param name="oldCriterion">the criterion before the change</param>
    /// <param name="newCriterion">the criterion after the change</param>
    public delegate void SearchCriterionEventHandler(ISearchCriterionBase oldCriterion, ISearchCriterionBase newCriterion);
}
