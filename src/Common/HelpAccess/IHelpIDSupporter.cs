namespace torneTec.Common.HelpAccess
{
    /// <summary>
    /// A control that has its own help topic.
    /// </summary>
    public interface IHelpIDSupporter
    {
        /// <summary>
        /// Gets the id of the control's help topic.
        /// </summary>
        int HelpID { get; }
    }
}
