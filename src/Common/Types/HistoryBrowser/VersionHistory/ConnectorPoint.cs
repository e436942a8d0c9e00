using System.Windows;

namespace torneTec.Common.Types.HistoryBrowser.VersionHistory
{
    /// <summary>
    /// The points where lines join a <see cref="Node"/>: the middles of its top and bottom edges.
    /// </summary>
    public class ConnectorPoint
    {
        /// <summary>
        /// Gets or sets the middle of the top edge.
        /// </summary>
        public Point Top { get; set; }

        /// <summary>
        /// Gets or sets the middle of the bottom edge.
        /// </summary>
        public Point Bottom { get; set; }
    }
}
