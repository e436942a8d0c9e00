namespace torneTec.Common.Wizard
{
    /// <summary>
    /// A wizard pane that can forbid leaving it by Next or Finish.
    /// </summary>
    public interface IWizardInhibitNextPage
    {
        /// <summary>
        /// Gets whether Next and Finish may leave the pane now.
        /// </summary>
        bool IsSwitchToNextPageAllowed { get; }
    }
}
