namespace torneTec.Common.Wizard
{
    /// <summary>
    /// A wizard pane that names its step and the wizard's caption.
    /// </summary>
    public interface IWizardCaptionStringProvider
    {
        /// <summary>
        /// Gets the text of the pane's step label and of the wizard's title while the pane is shown.
        /// </summary>
        string CaptionString { get; }
    }
}
