/*
 * Exception type for the Mass layer with only the standard constructors: none, message, message
 * plus inner exception, and the protected serialization constructor used during deserialization.
 */
using System;

namespace Jalmevik.Mass
{
    public class MassException : Exception
    {

        public MassException()
            : base()
        {
        }

        public MassException(string message)
            : base(message)
        { 
        }

        public MassException(string message, Exception innerException)
            : base(message, innerException)
        { 
        }

        protected MassException(
            System.Runtime.Serialization.SerializationInfo info, 
            System.Runtime.Serialization.StreamingContext context) 
            : base(info, context)
        { 
        }

    }
}
