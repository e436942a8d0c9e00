namespace torneTec.Common.Wizard
{
    /// <summary>
    /// A wizard pane that is told when it is shown, left, and how the wizard ended.
    /// </summary>
    public interface IWizardPane
    {
        /// <summary>
        /// Called after the pane became the current pane.
        /// </summary>
        void PaneEntered();

        /// <summary>
        /// Called when another pane replaces this one.
        /// </summary>
        void PaneLeft();

        /// <summary>
        /// Called when the wizard closed with Finish.
        /// </summary>
        void WizardFinished();

        /// <summary>
        /// Called when the wizard closed any other way.
        /// </summary>
        void WizardCanceled();
    }
}
