/*
 * Defines an exception type that adds no members of its own, and each constructor passes its
 * arguments unchanged to the base Exception.
 */
using System;
using System.Runtime.Serialization;

namespace DRADELIN.Base.Common
{
    public class InstanciationException : Exception
    {
        public InstanciationException()
        {
        }

        public InstanciationException(string message) : base(message)
        {
        }

        public InstanciationException(string message, Exception innerException) : base(message, innerException)
        {
        }

        /// <summary>
        /// Serialization constructor, which lets an instance be rebuilt from SerializationInfo
        /// data.
        /// </summary>
        protected InstanciationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
