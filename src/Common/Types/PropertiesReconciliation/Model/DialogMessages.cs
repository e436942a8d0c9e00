using System.Windows;

namespace torneTec.Common.Types.PropertiesReconciliation.Model
{
    /// <summary>
    /// The messages shown above and below the reconciliation grid, each with an optional icon.
    /// </summary>
    public class DialogMessages
    {
        /// <summary>
        /// Gets or sets the message above the grid; none is shown if it is empty.
        /// </summary>
        public string MainMessageText { get; set; }

        /// <summary>
        /// Gets or sets the icon of the message above the grid.
        /// </summary>
        public MessageBoxImage MainMessageImage { get; set; }

        /// <summary>
        /// Gets or sets the message below the grid; none is shown if it is empty.
        /// </summary>
        public string OptionalMessageText { get; set; }

        /// <summary>
        /// Gets or sets the icon of the message below the grid.
        /// </summary>
        public MessageBoxImage OptionalMessageImage { get; set; }
    }
}
