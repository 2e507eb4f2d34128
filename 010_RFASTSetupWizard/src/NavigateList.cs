/*
 * List extension methods for stepping between pages, locating items with IndexOf.
 */
using System;
using System.Collections.Generic;

namespace RFASTSetupWizard
{
    public static class NavigateList
    {
        /// <summary>
        /// Example: in a five-item list, the item at index 4 yields index 0.
        /// </summary>
        public static T NextOf<T>(this IList<T> list, T item)
        {
            return list[list.IndexOf(item) + 1 == list.Count ? 0 : list.IndexOf(item) + 1];
        }

        public static T PreviousOf<T>(this IList<T> list, T item)
        {
            return list[list.IndexOf(item) - 1 == -1 ? 0 : list.IndexOf(item) - 1];
        }
    }
}
