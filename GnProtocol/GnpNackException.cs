using System;

namespace GnProtocol
{
    /// <summary>
    /// Thrown when the device answers a request with a NACK; NackCode is the NACK's first data byte.
    /// </summary>
    public class GnpNackException : ApplicationException
    {
        public GnpNackException(string message, NackSubcommand nackCode)
            : base(message)
        {
            NackCode = nackCode;
        }

        public NackSubcommand NackCode { get; }
    }
}
