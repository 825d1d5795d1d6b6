// Stand-in for the Lync 2013 SDK's exceptions (assembly Microsoft.Lync.Model) that 056 catches.
using System;

namespace Microsoft.Lync.Model
{
    public class LyncClientException : Exception
    {
        public LyncClientException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Thrown by LyncClient.GetClient when no client runs.
    /// </summary>
    public class ClientNotFoundException : LyncClientException
    {
        public ClientNotFoundException(string message) : base(message)
        {
        }
    }

    public class ItemNotFoundException : LyncClientException
    {
        public ItemNotFoundException(string message) : base(message)
        {
        }
    }

    public class InvalidStateException : LyncClientException
    {
        public InvalidStateException(string message) : base(message)
        {
        }
    }
}
