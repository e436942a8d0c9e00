using System.Runtime.InteropServices;

namespace torneTec.Common.Automation
{
    /// <summary>Tells whether a UI test tool drives this process through its native automation library.</summary>
    public static class AutomationFlag
    {
        /// <summary>Gets a value indicating whether the process is driven by a UI test tool.</summary>
        /// <exception cref="System.DllNotFoundException">The test tool's automation library is not installed.</exception>
        public static bool IsAutomated
        {
            get
            {
                return IsProcessAutomated() != 0;
            }
        }

        [DllImport("TestAutomationAgent")]
        private static extern int IsProcessAutomated();
    }
}
