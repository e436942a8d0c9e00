namespace torneTec.Common.HelpAccess
{
    /// <summary>
    /// The HTML Help commands that <see cref="IHelpManager.DisplayHelp"/> carries out.
    /// </summary>
    public enum HelpCommands
    {
        /// <summary>Shows a help topic.</summary>
        HH_DISPLAY_TOPIC = 0x0000
    }
}
