using System;

namespace torneTec.Common.Wizard
{
    /// <summary>
    /// A wizard pane that can be switched off, so that Back and Next skip it.
    /// </summary>
    public interface IWizardEnabledControl
    {
        /// <summary>
        /// Raised when <see cref="PaneEnabled"/> changed.
        /// </summary>
        event EventHandler PaneEnabledChanged;

        /// <summary>
        /// Gets whether the pane takes part in the wizard.
        /// </summary>
        bool PaneEnabled { get; }
    }
}
