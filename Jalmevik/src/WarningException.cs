/*
 * Client exception derived from Forest.TcpcsClientException whose Message is the base message
 * prefixed with "WarningException:", so "disk full" reads "WarningException:disk full".
 */
using System;

namespace Jalmevik
{
    public class WarningException : Forest.TcpcsClientException
    {
        public WarningException()
            : base()
        {
        }

        public WarningException(string message)
            : base(message)
        { 
        }

        public WarningException(string message, Exception innerException)
            : base(message, innerException)
        { 
        }

        public override string Message
        {
            get
            {
                return "WarningException:" + base.Message;
            }
        }
    }
}
