/*
 * Defines two parameterless exceptions raised around abstract aquilon properties; each constructor
 * passes a fixed message to the base Exception, so no detail about the offending property is
 * carried.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class CantCreateAbstractPropertyException : Exception
    {
        public CantCreateAbstractPropertyException()
            :base("Cant create abstract aquilon property in database. Please create one of descendant classes.")
        {
            
        }
    }

    public class CantAccessAbstractPropertyException : Exception
    {
        public CantAccessAbstractPropertyException()
            : base("Cant create abstract aquilon property in database. Please create one of descendant classes.")
        {

        }
    }
}
