/*
 * Maps a sequence through an async transform one element at a time. Each call is awaited before
 * the next starts, so results keep input order and calls never overlap. A throwing transform stops
 * the loop and the exception propagates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CytaDor.DeviceApis.FirmwareUpdate.Facade.Helpers
{
    internal static class EnumerableAsyncExtensions
    {
        public static async Task<IReadOnlyList<TOut>> SelectAsync<TIn, TOut>(this IEnumerable<TIn> elements, System.Func<TIn, Task<TOut>> transform)
        {
            List<TOut> results = new List<TOut>();
            foreach (var element in elements)
            {
                var result = await transform(element);
                results.Add(result);
            }
            return results;
        }
    }
}
