namespace torneTec.Common.Wizard
{
    /// <summary>
    /// A wizard pane that is handed the wizard hosting it.
    /// </summary>
    public interface IWizardParentReceiver
    {
        /// <summary>
        /// Hands the pane its wizard when the wizard loads.
        /// </summary>
        /// <param name="owner">The wizard hosting the pane</param>
        void SetOwner(IWizard owner);
    }
}
