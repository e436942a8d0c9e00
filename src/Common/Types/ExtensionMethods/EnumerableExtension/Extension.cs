using System.Collections.Generic;

namespace torneTec.Common.Types.ExtensionMethods.EnumerableExtension
{
    /// <summary>
    /// This class provides extension methods for <see cref="IEnumerable{T}"/>
    /// objects used in using LINQ.
    /// </summary>
    public static class Extension
    {
        /// <summary>
        /// This method creates a single <see cref="IEnumerable{T}"/> from T.
        /// </summary>
        /// <typeparam name="T">Enumerator type.</typeparam>
        /// <param name="t">The object of type T that will turn into a enumerative list.</param>
        /// <returns>A new <see cref="IEnumerable{T}"/> object with type T.</returns>
        /// <example>
        /// Create a single <b>IEnumerable</b> from a given <see
        /// cref="System.IO.FileInfo"/> object.
        /// <code>
        /// FileInfo fi = new FileInfo(@"c:\myfile.txt"); // create a single FileInfo object
        /// IEnumerable&lt;FileInfo&gt; files = fi.AsSingleEnumerable(); // create an IEnumerable object
        /// </code>
        /// </example>
        public static IEnumerable<T> AsSingleEnumerable<T>(this T t)
        {
            // Lazy iterator: each enumeration yields t exactly once. A null t gives a sequence
            // with one null element, not an empty one.
            yield return t;
        }
    }
}
