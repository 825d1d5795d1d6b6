/*
 * Lazily yields an exception and then each InnerException below it, outermost first. A null
 * exception yields an empty sequence.
 */
using System;
using System.Collections.Generic;

namespace CydaZo.Helpers
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<Exception> Flatten(this Exception ex)
        {
            if (ex == null)
            {
                yield break;
            }
            
            do
            {
                yield return ex;
                ex = ex.InnerException;
            } while (ex != null);
        }
    }
}
