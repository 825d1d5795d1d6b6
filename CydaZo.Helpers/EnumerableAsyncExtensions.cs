/*
 * Async counterparts of Select and Any that await one element's delegate before starting the next.
 * Calls never overlap, and results keep the input order.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CydaZo.Helpers
{
    internal static class EnumerableAsyncExtensions
    {
        public static async Task<IReadOnlyList<TOut>> SelectAsync<TIn, TOut>(this IEnumerable<TIn> elements, Func<TIn, Task<TOut>> transform)
        {
            var results = new List<TOut>();
            foreach (var element in elements)
            {
                var transformResult = await transform(element);
                results.Add(transformResult);
            }

            return results;
        }

        /// <summary>
        /// Stops at the first element whose predicate returns true, so later predicates are not
        /// run; an empty sequence gives false.
        /// </summary>
        public static async Task<bool> AnyAsync<TIn>(this IEnumerable<TIn> elements, Func<TIn, Task<bool>> predicate)
        {
            foreach (var element in elements)
            {
                if (await predicate(element))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
