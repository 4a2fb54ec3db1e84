/*
 * Defines an exception for an unexpected database response, appending caller detail to a fixed
 * message.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class FatalDbAccessException : Exception
    {
        private const string MessagePattern = "Request to database returns unexpected value. ";

        public FatalDbAccessException(string additionalInfo)
            : base(MessagePattern + additionalInfo)
        {
            
        }
    }
}
