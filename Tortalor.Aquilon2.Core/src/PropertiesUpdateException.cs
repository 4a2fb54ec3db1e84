/*
 * Defines a parameterless exception stating that global properties may be updated only through
 * their holding item or group.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class PropertiesUpdateException : Exception
    {
        private const string MessagePattern = "Global properties can be updated only by their holders (Item or Group).";
        public PropertiesUpdateException()
            : base(MessagePattern )
        {

        }
    }
}
