/*
 * Defines an exception for database data in an unexpected format; the caller's detail text is
 * appended after a fixed message.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class DataBaseWrongFormatException : Exception
    {
        private const string MessagePattern = "One of information stored in database has unexpected (wrong) format. ";
        public DataBaseWrongFormatException(string additionalInfo)
            : base(MessagePattern + additionalInfo)
        {
            
        }
    }
}
