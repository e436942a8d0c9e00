using System;
using System.Windows.Forms;

namespace torneTec.Common.Wizard
{
    /// <summary>
    /// The wizard that hosts the panes, as a pane sees it.
    /// </summary>
    public interface IWizard
    {
        /// <summary>
        /// Gets the first pane of type <paramref name="requiredType"/> other than <paramref name="sender"/>.
        /// </summary>
        /// <param name="requiredType">Specifies the required type</param>
        /// <param name="sender">Specifies the pane sender</param>
        /// <returns>The sibling pane, or null if none is of that type.</returns>
        object GetSibling(Type requiredType, Control sender);
    }
}
