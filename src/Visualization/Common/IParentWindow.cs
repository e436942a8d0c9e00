using System.Drawing;
using System.Windows.Forms;

namespace torneTec.Visualization.Common
{
    /// <summary>
    /// The control that hosts drawn items: it paints them and forwards its mouse input to them.
    /// </summary>
    public interface IParentWindow
    {
        /// <summary>
        /// The control that contains the window; items use it for screen coordinates and to run
        /// code on the UI thread.
        /// </summary>
        Control Parent { get; }

        /// <summary>
        /// <value> <c>True</c> if the window has captured the mouse; otherwise, <c>false</c>.</value>.
        /// </summary>
        bool Capture { get; set; }

        /// <summary>
        /// The cursor shown over the window.
        /// </summary>
        Cursor Cursor { get; set; }

        /// <summary>
        /// Marks an area of the window to be repainted.
        /// </summary>
        /// <param name="rc">the area in client coordinates</param>
        void Invalidate(Rectangle rc);
    }
}
