using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace torneTec.Common.Types.HistoryBrowser.VersionHistory
{
    /// <summary>
    /// Places the nodes of the version history graph.
    /// </summary>
    internal static class NodeArranger
    {
        private const double ColumnGap = 30;
        private const double RowGap = 30;

        /// <summary>
        /// Turns the rows upside down, so that the newest row is on top.
        /// </summary>
        /// <param name="nodes">The nodes, numbered from the oldest row.</param>
        public static void FlipVerticalPositions(List<Node> nodes)
        {
            int lastRow = nodes.Select(n => n.Row).DefaultIfEmpty().Max();
            foreach (var node in nodes)
            {
                node.Row = lastRow - node.Row;
            }
        }

        /// <summary>
        /// Places each node on the canvas by its column and row.
        /// </summary>
        /// <param name="nodes">The nodes.</param>
        public static void ArrangeHorizontalPostions(List<Node> nodes)
        {
            foreach (var node in nodes)
            {
                Canvas.SetLeft(node, node.Col * (node.Width + ColumnGap));
                Canvas.SetTop(node, node.Row * (node.Height + RowGap));
            }
        }
    }
}
