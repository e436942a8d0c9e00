// Stand-in for AutomationInteropProvider of the Windows UIAutomationProvider assembly, which Mono
// lacks. It answers as a process with no UI Automation client does: no provider is handed to a
// client, and a window's host provider has nothing of its own to report.
namespace System.Windows.Automation.Provider
{
    /// <summary>Methods and fields that a UI Automation provider uses to talk to its host.</summary>
    public static class AutomationInteropProvider
    {
        /// <summary>The object id of WM_GETOBJECT that asks for the UI Automation root.</summary>
        public const int RootObjectId = -25;

        /// <summary>
        /// Returns the provider to the client that sent WM_GETOBJECT. There is no client here, so
        /// nothing is marshalled and the result is zero.
        /// </summary>
        public static IntPtr ReturnRawElementProvider(IntPtr hwnd, IntPtr wParam, IntPtr lParam, IRawElementProviderSimple el)
        {
            return IntPtr.Zero;
        }

        /// <summary>Gets the host provider of a window.</summary>
        public static IRawElementProviderSimple HostProviderFromHandle(IntPtr hwnd)
        {
            return new HostProvider();
        }

        /// <summary>
        /// The provider of a window. Without a UI Automation core it has no patterns or properties.
        /// </summary>
        private sealed class HostProvider : IRawElementProviderSimple
        {
            public ProviderOptions ProviderOptions
            {
                get { return ProviderOptions.ClientSideProvider; }
            }

            public IRawElementProviderSimple HostRawElementProvider
            {
                get { return null; }
            }

            public object GetPatternProvider(int patternId)
            {
                return null;
            }

            public object GetPropertyValue(int propertyId)
            {
                return null;
            }
        }
    }
}
