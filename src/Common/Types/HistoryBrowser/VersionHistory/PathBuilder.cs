using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace torneTec.Common.Types.HistoryBrowser.VersionHistory
{
    /// <summary>
    /// Builds the lines between the nodes of the version history graph.
    /// </summary>
    internal static class PathBuilder
    {
        /// <summary>
        /// Builds the line from one connector point to another; at zoom 1 it is drawn aliased and
        /// snapped to device pixels.
        /// </summary>
        /// <param name="from">The start of the line.</param>
        /// <param name="to">The end of the line.</param>
        /// <param name="zoom">The current zoom value.</param>
        /// <returns>The line.</returns>
        public static Path BuildPath(Point from, Point to, double zoom)
        {
            var path = new Path
            {
                Data = new LineGeometry(from, to),
                Stroke = Brushes.Gray,
                StrokeThickness = 1,
                SnapsToDevicePixels = zoom.Equals(1)
            };
            path.SetValue(RenderOptions.EdgeModeProperty, zoom.Equals(1) ? EdgeMode.Aliased : EdgeMode.Unspecified);
            return path;
        }
    }
}
