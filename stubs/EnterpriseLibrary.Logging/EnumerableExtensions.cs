// Stand-in for Enterprise Library Common's EnumerableExtensions (assembly
// Microsoft.Practices.EnterpriseLibrary.Common, namespace
// Microsoft.Practices.EnterpriseLibrary.Common.Utility), which is not served here; it ships in
// the Logging stand-in's assembly because its only caller (056) uses it for logging.
using System;
using System.Collections.Generic;

namespace Microsoft.Practices.EnterpriseLibrary.Common.Utility
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Runs the action once for every item of the sequence, in order.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> sequence, Action<T> action)
        {
            foreach (var item in sequence)
            {
                action(item);
            }
        }
    }
}
