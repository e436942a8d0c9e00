using System;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using torneTec.Common.Interop.Win32Native;

namespace torneTec.Common.Types.ExtensionMethods.ImagingExtension
{
    /// <summary>
    /// This class provides extension methods for <see cref="System.Drawing.Bitmap"/>
    /// and <see cref="System.Drawing.Icon"/> objects.</summary>
    /// <remarks>To use these extension methods the client class has to use
    /// namespace <b>torneTec.Common.Types.ExtensionMethods.ImagingExtension</b>
    /// and namespace <b>System.Drawing</b>.
    /// </remarks>
    /// <example>
    /// <code>
    /// using torneTec.Common.Types.ExtensionMethods.ImagingExtension;
    /// using System.Drawing;
    ///
    /// Bitmap bmp = new Bitmap(@"c:\mybitmap.bmp");
    /// BitmapSource bs = bmp.CreateBitmapSource();
    /// </code>
    /// </example>
    public static class Extension
    {
        /// <summary>
        /// Create a <see cref="BitmapSource"/> object from a <see
        /// cref="System.Drawing.Bitmap"/> object.
        /// </summary>
        /// <param name="bitmap">The <paramref name="bitmap"/> object from which the <see cref="BitmapSource"/>
        /// is created.</param>
        /// <returns>A valid <see cref="BitmapSource"/> object.</returns>
        /// <exception cref="InvalidOperationException">The method may throw the following
        /// exception:
        /// <list type="bullet">
        /// <item>InvalidOperationException (Windows Presentation Foundation only) - a custom
        /// (unsupported) pixel format was used.</item>
        /// </list>
        /// </exception>
        public static BitmapSource CreateBitmapSource(this System.Drawing.Bitmap bitmap)
        {
            // GetHbitmap returns a new GDI handle owned by the caller. The BitmapSource holds its
            // own copy of the pixels, so the handle is deleted afterwards to release the GDI
            // object.
            IntPtr hBitmap = bitmap.GetHbitmap();
            // An empty rect takes the whole image, and the zero palette handle means no palette is
            // supplied.
            BitmapSource bitmapSource = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, System.Windows.Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            Gdi32.DeleteObject(hBitmap);
            return bitmapSource;
        }

        /// <summary>
        /// Create a <see cref="BitmapSource"/> object from a <see
        /// cref="System.Drawing.Icon"/>
        /// object.
        /// </summary>
        /// <param name="icon">The <paramref name="icon"/> object from which the <see cref="BitmapSource"/>
        /// is created.</param>
        /// <returns>A valid <see cref="BitmapSource"/> object.</returns>
        public static BitmapSource CreateBitmapSource(this System.Drawing.Icon icon)
        {
            // Converted through an intermediate Bitmap so the same handle creation and release
            // applies; the Bitmap is released once the BitmapSource holds its pixels.
            using (System.Drawing.Bitmap bitmap = icon.ToBitmap())
            {
                return CreateBitmapSource(bitmap);
            }
        }
    }
}
