using System;
using System.Runtime.InteropServices;

namespace torneTec.Common.Interop.Win32Native
{
    /// <summary>
    /// Functions of gdi32.dll.
    /// </summary>
    public static class Gdi32
    {
        /// <summary>Deletes a GDI object and frees its resources.</summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
