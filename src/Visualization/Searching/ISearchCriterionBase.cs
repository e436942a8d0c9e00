using System.Drawing;

namespace torneTec.Visualization.Searching
{
    /// <summary>
    /// A search criterion offered in the search toolbar's drop-down.
    /// </summary>
    public interface ISearchCriterionBase
    {
        /// <summary>
        /// The name shown in the drop-down; it identifies the criterion there.
        /// </summary>
        string Text { get; }

        /// <summary>
        /// The image shown in the drop-down and on the criterion button.
        /// </summary>
        Image Icon { get; }

        /// <summary>
        /// The tooltip of the criterion.
        /// </summary>
        string Tooltip { get; }
    }
}
