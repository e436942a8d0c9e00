using System;

namespace torneTec.Common.Types.ExtensionMethods.ValueTypesExtension
{
    /// <summary>
    /// This class provides extension methods
    /// for primitive data types.</summary>
    public static class Extension
    {

        /// <summary>
        /// Bool to integer conversion
        /// </summary>
        /// <param name="b">bool value</param>
        /// <returns><b>true</b> is returns as 1 and <b>false</b> as 0.</returns>
        public static int ToInt(this bool b)
        {
            return b ? 1 : 0;
        }

        /// <summary>
        /// Converts a IntPtr Value (x86 or x64) into an Object.
        /// </summary>
        /// <returns>An object that contains the IntPtr Value</returns>
        public static object ToObjectPtr(this IntPtr intPtr)
        {
            // A 64-bit process gives a boxed ulong and a 32-bit process a boxed uint. Negative
            // pointers wrap, e.g. -1 becomes 4294967295 on 32-bit.
            return (IntPtr.Size == 8) ? (object)(ulong)intPtr.ToInt64() : (uint)intPtr.ToInt32();
        }
    }
}
