using System;

namespace ValmeRen
{
    /// <summary>
    /// Exception type for transfer errors; none of the devices shown throw it.
    /// </summary>
    public class TransferErrorException : ApplicationException
    {
        public TransferErrorException(string message)
            : base(message)
        {
        }
    }
}
