using System.Runtime.InteropServices;

namespace torneTec.Common.HelpAccess
{
    /// <summary>
    /// The host program's help display. It is registered in the service provider under this interface's GUID.
    /// </summary>
    [Guid("f31aa0cf-d249-47dc-9a62-5e57902bf540")]
    public interface IHelpManager
    {
        /// <summary>
        /// Carries out an HTML Help command.
        /// </summary>
        /// <param name="helpFile">The help file, or an empty string for the host's default help file</param>
        /// <param name="helpId">The id of the help topic</param>
        /// <param name="command">The HTML Help command</param>
        /// <param name="data">The command's additional data</param>
        void DisplayHelp(string helpFile, int helpId, HelpCommands command, int data);
    }
}
