using System.Collections.Generic;

namespace torneTec.Visualization
{
    /// <summary>
    /// An item of the owner's view that the search toolbar can search.
    /// </summary>
    public interface ISearchBarSearchItem
    {
        /// <summary>
        /// <value> <c>True</c> if the item matches the current search; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool Matching { get; set; }

        /// <summary>
        /// The child items, in view order; may be <c>null</c>.
        /// </summary>
        IList<ISearchBarSearchItem> Items { get; }

        /// <summary>
        /// The object handed to the search criteria.
        /// </summary>
        object SearchTarget { get; }
    }
}
