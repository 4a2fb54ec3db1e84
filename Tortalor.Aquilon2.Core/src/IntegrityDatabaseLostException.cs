/*
 * Defines an exception raised when two values read from the database disagree, quoting both values
 * in the message.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class IntegrityDatabaseLostException :Exception
    {
        public IntegrityDatabaseLostException(string oneSource, string secondSource)
            :base(string.Format("Integrity of database was lost! Data \"{0}\" and \"{1}\" that getted from DB are different!", oneSource, secondSource) )
        {
            
		}
    }
}
