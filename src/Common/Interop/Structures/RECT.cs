using System.Runtime.InteropServices;

namespace torneTec.Common.Interop.Structures
{
    /// <summary>
    /// The Win32 RECT structure: the edges of a rectangle.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct RECT
    {
        public int left;
        public int top;
        public int right;
        public int bottom;
    }
}
