using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Common
{
    /// <summary>
    /// An item that draws itself into an area of its parent window.
    /// </summary>
    public interface IDrawingItem
    {
        /// <summary>
        /// The item's area in the parent window's client coordinates.
        /// </summary>
        Rectangle Rect { get; set; }

        /// <summary>
        /// <value> <c>True</c> if the item is neither drawn nor takes input; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool IsInvisible { get; set; }

        /// <summary>
        /// Draws the item; called from the parent window's paint handler.
        /// </summary>
        /// <param name="e">the parent window's paint arguments</param>
        void Draw(PaintEventArgs e);
    }
}
