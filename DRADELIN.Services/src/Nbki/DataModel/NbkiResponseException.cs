/*
 * Exception type that adds no state of its own, passing any message and inner exception straight
 * to the base Exception constructors.
 */
using System;

namespace DRADELIN.Services.Nbki.DataModel
{
    public class NbkiResponseException : Exception
    {
        public NbkiResponseException()
        { }

        public NbkiResponseException(string message) : base(message)
        { }

        public NbkiResponseException(string message, Exception innerException)
            : base(message, innerException)
        { }

        /// <summary>
        /// Protected constructor that rebuilds the exception from SerializationInfo, for
        /// deserialization or for subclasses to chain to.
        /// </summary>
        protected NbkiResponseException(System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        { }
    }
}
