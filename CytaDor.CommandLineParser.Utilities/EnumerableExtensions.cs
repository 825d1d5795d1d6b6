/*
 * Returns the zero-based position of the first element that satisfies the predicate, or -1 when
 * none does.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CytaDor.CommandLineParser.Utilities
{
    internal static class EnumerableExtensions
    {
        public static int IndexOf<T>(this IEnumerable<T> collection, Func<T, bool> predicate)
        {
            int index = 0;
            foreach (var val in collection)
            {
                if (predicate.Invoke(val))
                {
                    // Stops at the first match, so later elements are never evaluated.
                    return index;
                }

                ++index;
            }

            return -1;
        }
    }
}
