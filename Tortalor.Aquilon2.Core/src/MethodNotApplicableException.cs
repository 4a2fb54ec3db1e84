/*
 * Defines an exception reporting that a named method does not apply to a named type; the two
 * arguments fill placeholders {0} and {1} of the fixed pattern.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class MethodNotApplicableException : Exception
    {
        private const string MessagePattern =
            "Method \"{0}\" not applicable for type \"{1}\". " +
            "For more information look into \"Aquilon 2 Programming Guide -> Security subsytem\".";

        public MethodNotApplicableException(string methodName, string typeName)
            : base(string.Format(MessagePattern, methodName, typeName))
        {
            
        }
    }
}
