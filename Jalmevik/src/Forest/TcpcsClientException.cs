using System;

namespace Jalmevik.Forest
{
    /// <summary>
    /// An error answered by the other side of a service connection, or a warning meant for the user.
    /// </summary>
    public class TcpcsClientException : Exception
    {
        public TcpcsClientException()
            : base()
        {
        }

        public TcpcsClientException(string message)
            : base(message)
        {
        }

        public TcpcsClientException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
