using System;
using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Common
{
    /// <summary>
    /// An item that receives the mouse input its parent window forwards to it.
    /// </summary>
    public interface IMouseInputReceiver
    {
        /// <summary>
        /// The left button was pressed.
        /// </summary>
        void OnLButtonDown(MouseEventArgs e);

        /// <summary>
        /// The right button was pressed.
        /// </summary>
        void OnRButtonDown(MouseEventArgs e);

        /// <summary>
        /// A button was released.
        /// </summary>
        void OnMouseUp(MouseEventArgs e);

        /// <summary>
        /// The mouse moved.
        /// </summary>
        void OnMouseMove(MouseEventArgs e);

        /// <summary>
        /// The mouse was double-clicked.
        /// </summary>
        void OnMouseDoubleClick(MouseEventArgs e);

        /// <summary>
        /// The mouse entered the item.
        /// </summary>
        void OnMouseEnter(EventArgs e);

        /// <summary>
        /// The mouse left the item.
        /// </summary>
        void OnMouseLeave(EventArgs e);

        /// <summary>
        /// Maps a point of the parent window to the coordinates the item expects.
        /// </summary>
        /// <param name="p">a point in the parent window's client coordinates</param>
        /// <returns>the point in the item's coordinates</returns>
        Point TransformMouseCoordinates(Point p);
    }
}
