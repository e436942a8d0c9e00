using System.Collections.Generic;

namespace torneTec.Visualization
{
    /// <summary>
    /// The owner of a <see cref="SearchToolBar"/>: the view that holds the searched items.
    /// </summary>
    public interface ISearchToolBarSite
    {
        /// <summary>
        /// The top-level items of the view, in view order.
        /// </summary>
        IList<ISearchBarSearchItem> Items { get; }

        /// <summary>
        /// The items that match the current search, filled by the search toolbar in view order.
        /// </summary>
        IList<ISearchBarSearchItem> MatchedItems { get; }

        /// <summary>
        /// Moves the input focus to the owner.
        /// </summary>
        /// <returns><c>True</c> if the focus was set; otherwise, <c>false</c>.</returns>
        bool Focus();
    }
}
