using System;

namespace ValmeRen
{
    /// <summary>
    /// Library exception, distinct from System.TimeoutException; callers catching one will not
    /// catch the other.
    /// </summary>
    public class TimeoutException : ApplicationException
    {
        public TimeoutException(string message)
            : base(message)
        {
        }
    }
}
