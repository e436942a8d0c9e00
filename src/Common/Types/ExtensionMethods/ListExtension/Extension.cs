using System;
using System.Collections.Generic;

namespace torneTec.Common.Types.ExtensionMethods.ListExtension
{
    /// <summary>
    /// This class adds some extension methods to <see cref="IList{T}"/>.
    /// </summary>
    public static class Extension
    {
        /// <summary>
        /// The first item in list matching the predicate will be removed.
        /// </summary>
        /// <typeparam name="T">The type of elements in the list.</typeparam>
        /// <param name="list">The list to be updated.</param>
        /// <param name="pred">The predicate to test against each item in the list.</param>
        public static void RemoveFirstItem<T>(this IList<T> list, Predicate<T> pred)
        {
            // Empty list or no match: nothing is removed.
            for (var i = 0; i < list.Count; i++)
            {
                if (pred(list[i]))
                {
                    list.RemoveAt(i);
                    // Stops after the first removal, so later matches stay.
                    break;
                }
            }
        }

        /// <summary>
        /// All items in list matching the predicate will be removed.
        /// </summary>
        /// <typeparam name="T">The type of elements in the list.</typeparam>
        /// <param name="list">The list to be updated.</param>
        /// <param name="pred">The predicate to test against each item in the list.</param>
        public static void RemoveItems<T>(this IList<T> list, Predicate<T> pred)
        {
            // Iterating backwards means RemoveAt only shifts items that were already tested, so no
            // match is skipped.
            for (var i = list.Count - 1; i >= 0; i--)
            {
                if (pred(list[i]))
                {
                    list.RemoveAt(i);
                }
            }
        }
    }
}
