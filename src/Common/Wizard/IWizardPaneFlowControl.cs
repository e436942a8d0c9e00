using System;

namespace torneTec.Common.Wizard
{
    /// <summary>
    /// A wizard pane that holds back Next and Finish until its configuration is complete.
    /// </summary>
    public interface IWizardPaneFlowControl
    {
        /// <summary>
        /// Raised when <see cref="PaneConfigurationComplete"/> may have changed.
        /// </summary>
        event EventHandler PaneConfigurationChanged;

        /// <summary>
        /// Gets whether the pane's configuration is complete.
        /// </summary>
        bool PaneConfigurationComplete { get; }
    }
}
